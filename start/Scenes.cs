// The scenes and prefabs of the game as the start builds them: root objects with the game's real components, made
// inactive, filled (Wire.Fill), then switched on - the SceneContext's object first, as Zenject needs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Start
{
    public static class Scenes
    {
        public const string Preloader = "Preloader";
        public const string Init = "Init";
        public const string MainMenu = "Main_Menu";
        public static readonly string[] SurvivalScenes = { "survival_procedural", "endless_survival_nexus" };

        // The game states the game-states prefab holds, each on its own child object.
        private static readonly string[] States =
        {
            "StateMachine.States.LoadingState", "ShaderPrewarm.ShadersPrewarmState", "StateMachine.States.MainMenuState",
            "StateMachine.States.LevelInitializationState", "StateMachine.States.ReadyToPlayState", "StateMachine.States.PlayState",
            "StateMachine.States.PauseState", "StateMachine.States.ReadingState", "StateMachine.States.CinematicState",
            "StateMachine.States.DeadState", "StateMachine.States.VictoryState",
        };

        // The windows the main menu's canvas holds (and whatever else they inject, found by Canvas()).
        private static readonly string[] MenuWindows =
        {
            "PPRHD_MainMenu", "UI.Dialogs.DialogPopup", "Saves.UI.SavedGamesPopup", "Survival.UI.SurvivalModeStartPopup",
            "UI.Dialogs.LoadSaveDialog", "Characters.UI.CharacterSelectionPopup", "UI.MainMenu.LevelsPopup", "CreditsPopup",
            "UI.MainMenu.StatisticsPopup", "Difficulties.UI.DifficultyPopup", "Options.UI.OptionsPopup", "UI.ThanksForPlayingPopup",
            "Lore.UI.LoreMap",
        };

        // The level requirements prefab PPRHD_info_player_start spawns (its req_setup2): object path, components.
        private static readonly (string Path, string[] Types)[] Requirements =
        {
            ("Game", new[] { "PPRHD_Game", "PPRHD_ComboMeter", "PPRHD_GoreManager", "PPRHD_AudioMaster", "PPRHD_PowerSystemController",
                "PPRHD_raycasting_tools", "PPRHD_VolumeController", "PPRHD_combat_director", "PPRHD_TokenBank" }),
            ("Player", new[] { "PPRHD_player_locomotion_rb", "PPRHD_Player_Health", "PPRHD_player_inventory", "PPRHD_player_feedback",
                "PPRHD_PlayerStaminaController", "PPRHD_PlayerMana", "PPRHD_GrabIt", "PPRHD_PlayerProxy" }),
            ("Player/Camera", new[] { "PPRHD_player_camera", "MELDEVO_Camera", "PPRHD_UseCollider" }),
            ("Player/Camera/Weapons", new[] { "PPRHD_player_weapon_manager", "WeaponHolder", "WeaponInputs", "AmmunitionContainer" }),
            ("Player/Camera/Abilities", new[] { "PPRHD_player_ability_manager" }),
            ("UI", new[] { "PPRHD_UI", "PPRHD_UI_manager", "PPRHD_UI_WeaponInfo", "PPRHD_UI_StatusEffectOverlay", "LevelTitle", "Subtitles" }),
            ("UI/GameplayUI", new[] { "UI.GameplayUI" }),
            ("UI/PauseWindow", new[] { "PPRHD_UI_PauseGameWindow" }),
            ("UI/GameOverScreen", new[] { "PPRHD_UI_GameOverScreen" }),
            ("UI/LevelEndScreen", new[] { "PPRHD_UI_LevelEndScreen" }),
            ("UI/Reading", new[] { "PPRHD_UI_Reading" }),
            ("UI/Cinematic", new[] { "UI.CinematicUI" }),
        };

        private static Component s_LoadingScreen;
        private static GameObject s_Requirements;

        // Build order: Preloader (0), Init (1), Main_Menu, the levels of LevelsConfig, the survival scenes.
        public static void Register()
        {
            SceneManager.RegisterScene(Preloader, BuildPreloader);
            SceneManager.RegisterScene(Init, BuildInit);
            SceneManager.RegisterScene(MainMenu, BuildMainMenu);
            foreach (string level in Levels().Concat(SurvivalScenes).Distinct())
            {
                SceneManager.RegisterScene(level, BuildLevel);
            }

            ProjectContext.Builder = BuildProjectContext;
        }

        public static IEnumerable<string> Levels()
        {
            Type type = Wire.T("Progress.LevelsConfig");
            object config = type == null ? null : Wire.Config(type);
            return (Wire.Get(config, "_levels") as IEnumerable<string> ?? Array.Empty<string>()).Where(l => l != MainMenu);
        }

        private static Component LoadingScreenPrefab()
        {
            if (s_LoadingScreen == null)
            {
                s_LoadingScreen = Wire.Prefab("UI.LoadingScreen");
            }

            return s_LoadingScreen;
        }

        private static void BuildPreloader(Scene scene)
        {
            GameObject root = Wire.Obj("Preloader");
            Component preloader = Wire.Add(root, "Preloader");
            GameObject canvas = Wire.Obj("Canvas");
            canvas.AddComponent<Canvas>();
            TextMeshProUGUI text1 = Text(canvas.transform, "Text1", "Best played with headphones");
            TextMeshProUGUI text2 = Text(canvas.transform, "Text2", "This game contains flashing lights");
            text2.gameObject.SetActive(false);
            Wire.Set(preloader, "text1", text1);
            Wire.Set(preloader, "text2", text2);
            Wire.Set(preloader, "_loadingScreenPrefab", LoadingScreenPrefab());
            Type localization = Wire.T("Localization.LocalizationContainer");
            Wire.Set(preloader, "_localizationContainer", localization == null ? null : Wire.Config(localization));
            Wire.Fill(preloader);
            canvas.SetActive(true);
            root.SetActive(true);
        }

        private static TextMeshProUGUI Text(Transform parent, string name, string text)
        {
            var t = Wire.Obj(name, parent).AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        private static void BuildProjectContext(ProjectContext context)
        {
            Component installer = Wire.Add(context.gameObject, "Installers.ProjectInstaller");
            if (installer != null)
            {
                Wire.Set(installer, "_gameStates", GameStatesPrefab());
                Wire.Set(installer, "_loadingScreen", LoadingScreenPrefab());
                Wire.Fill(installer);
                context.Installers.Add((MonoInstaller)installer);
            }

            Type configs = Wire.T("Installers.ProjectConfigsInstaller");
            if (configs != null)
            {
                var configsInstaller = (ScriptableObjectInstaller)ScriptableObject.CreateInstance(configs);
                configsInstaller.name = configs.Name;
                Wire.Fill(configsInstaller);
                context.ScriptableObjectInstallers.Add(configsInstaller);
            }
        }

        private static GameObject GameStatesPrefab()
        {
            GameObject prefab = Engine.CreatePrefab("GameStates");
            Engine.CreatingAssets = true;
            try
            {
                foreach (string state in States)
                {
                    Wire.Fill(Wire.Make(state, prefab.transform));
                }
            }
            finally
            {
                Engine.CreatingAssets = false;
            }

            return prefab;
        }

        // A SceneContext on its own root; Hook adds an installer to it and wires its OnPreInstall/OnPostResolve.
        private static GameObject Context()
        {
            GameObject root = Wire.Obj("SceneContext");
            root.AddComponent<SceneContext>();
            return root;
        }

        private static void Hook(Component installer, SceneContext context)
        {
            if (installer == null)
            {
                return;
            }

            Wire.Fill(installer);
            if (installer is MonoInstaller mono && !context.Installers.Contains(mono))
            {
                context.Installers.Add(mono);
            }

            MethodInfo pre = installer.GetType().GetMethod("OnPreInstall", Type.EmptyTypes);
            MethodInfo post = installer.GetType().GetMethod("OnPostResolve", Type.EmptyTypes);
            if (pre != null)
            {
                context.PreInstall += () => pre.Invoke(installer, null);
            }

            if (post != null)
            {
                context.PostResolve += () => post.Invoke(installer, null);
            }
        }

        private static void Activate(GameObject context, params GameObject[] roots)
        {
            context.SetActive(true);
            foreach (GameObject root in roots)
            {
                root.SetActive(true);
            }
        }

        private static void BuildInit(Scene scene)
        {
            GameObject context = Context();
            Hook(Wire.Add(context, "Installers.InitSceneInstaller"), context.GetComponent<SceneContext>());
            Hook(Wire.Add(context, "ShaderPrewarm.ShadersPrewarmInstaller"), context.GetComponent<SceneContext>());
            Activate(context);
        }

        private static void BuildMainMenu(Scene scene)
        {
            GameObject canvas = Wire.Obj("Canvas");
            canvas.AddComponent<Canvas>();
            var made = new Dictionary<Type, Component>();
            var queue = new Queue<Component>();
            foreach (string window in MenuWindows)
            {
                Component c = Wire.Make(window, canvas.transform);
                if (c != null)
                {
                    made[c.GetType()] = c;
                    queue.Enqueue(c);
                }
            }

            // Whatever these components inject from the scene (a game MonoBehaviour type) gets an object on the canvas too.
            while (queue.Count > 0)
            {
                foreach (Type needed in InjectedComponents(queue.Dequeue().GetType()))
                {
                    if (!made.ContainsKey(needed) && !made.Keys.Any(needed.IsAssignableFrom))
                    {
                        Component c = Wire.Obj(needed.Name, canvas.transform).AddComponent(needed);
                        made[needed] = c;
                        queue.Enqueue(c);
                    }
                }
            }

            foreach (Component c in made.Values)
            {
                Wire.Fill(c);
            }

            GameObject context = Context();
            Component installer = Wire.Add(context, "Installers.MainMenuInstaller");
            Wire.Set(installer, "canvas", canvas);
            Hook(installer, context.GetComponent<SceneContext>());
            Activate(context, canvas);
        }

        private static IEnumerable<Type> InjectedComponents(Type type)
        {
            for (Type t = type; t != null && t.Assembly == Wire.Game; t = t.BaseType)
            {
                const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (FieldInfo f in t.GetFields(all).Where(f => f.IsDefined(typeof(InjectAttribute), true)))
                {
                    if (f.FieldType.Assembly == Wire.Game && typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract
                        && !IsGameState(f.FieldType))
                    {
                        yield return f.FieldType;
                    }
                }
            }
        }

        private static bool IsGameState(Type type)
        {
            Type state = Wire.T("StateMachine.GameState");
            return state != null && state.IsAssignableFrom(type);
        }

        private static GameObject RequirementsPrefab()
        {
            if (s_Requirements != null)
            {
                return s_Requirements;
            }

            s_Requirements = Engine.CreatePrefab("LevelRequirements", typeof(RectTransform));
            var made = new List<Component>();
            Engine.CreatingAssets = true;
            try
            {
                foreach ((string path, string[] types) in Requirements)
                {
                    Transform parent = s_Requirements.transform;
                    foreach (string part in path.Split('/'))
                    {
                        parent = parent.Find(part) ?? Wire.Obj(part, parent).transform;
                    }

                    made.AddRange(types.Select(t => Wire.Add(parent.gameObject, t)).Where(c => c != null));
                }

                made.ForEach(c => Wire.Fill(c));
            }
            finally
            {
                Engine.CreatingAssets = false;
            }

            return s_Requirements;
        }

        // A level: the level start (PPRHD_info_player_start with its LevelStates) holding the SceneContext and the
        // LevelInstaller, which looks for the level start in its parents.
        private static void BuildLevel(Scene scene)
        {
            GameObject root = Wire.Obj("PPRHD_info_player_start");
            var context = root.AddComponent<SceneContext>();
            Component installer = Wire.Add(root, "Installers.LevelInstaller");
            Component start = Wire.Add(root, "PPRHD_info_player_start");
            Wire.Add(root, "LevelStates");
            Wire.Set(start, "req_setup2", RequirementsPrefab());
            Wire.Fill(start);
            if (installer != null)
            {
                Hook(installer, context);
            }

            root.SetActive(true);
        }
    }
}
