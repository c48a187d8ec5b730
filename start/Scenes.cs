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
using Object = UnityEngine.Object;

namespace Start
{
    public static class Scenes
    {
        // Build index 0 is named Init: when the Preloader starts the ProjectContext, LoadingState reads the active scene
        // and takes any scene but Init and Main_Menu for a level to restart (from a save); index 1 holds the prewarm.
        public const string Init = "Init";
        public const string Prewarm = "ShadersPrewarm";
        public const string MainMenu = "Main_Menu";
        public static readonly string[] SurvivalScenes = { "survival_procedural", "endless_survival_nexus" };

        // The game states the project's game-states prefab holds, each on its own child object. States that inject
        // what only a scene binds live in that scene (GameState registers on Construct and leaves on OnDestroy):
        // MainMenuState (PPRHD_MainMenu) in Main_Menu, LevelInitializationState and ReadyToPlayState (level, player)
        // in each level.
        private static readonly string[] States =
        {
            "StateMachine.States.LoadingState", "ShaderPrewarm.ShadersPrewarmState", "StateMachine.States.PlayState",
            "StateMachine.States.PauseState", "StateMachine.States.ReadingState", "StateMachine.States.CinematicState",
            "StateMachine.States.DeadState", "StateMachine.States.VictoryState",
        };

        private static readonly string[] MenuStates = { "StateMachine.States.MainMenuState" };

        private static readonly string[] LevelStates = { "StateMachine.States.LevelInitializationState", "StateMachine.States.ReadyToPlayState" };

        // The windows the main menu's canvas holds (and whatever else they inject, added by Complete()).
        private static readonly string[] MenuWindows =
        {
            "PPRHD_MainMenu", "UI.Dialogs.DialogPopup", "Saves.UI.SavedGamesPopup", "Survival.UI.SurvivalModeStartPopup",
            "UI.Dialogs.LoadSaveDialog", "Characters.UI.CharacterSelectionPopup", "UI.MainMenu.LevelsPopup", "CreditsPopup",
            "UI.MainMenu.StatisticsPopup", "Difficulties.UI.DifficultyPopup", "Options.UI.OptionsPopup", "UI.ThanksForPlayingPopup",
            "Lore.UI.LoreMap",
        };

        // The windows' buttons as the scenes wire them: the window (component type) the button lies under, the button's
        // path there (a field's object where the window has one, else made), and the component (type, found in the same
        // scene or prefab) and public method its onClick calls, with a fixed argument as "Method(value)"; a Toggle passes
        // its value to a method of one argument.
        private static readonly (string Window, string Button, string Type, string Method)[] Buttons =
        {
            ("PPRHD_MainMenu", "startGameBtn", "PPRHD_MainMenu", "OnNewGamePressed"), ("PPRHD_MainMenu", "newGameBtn", "PPRHD_MainMenu", "OnNewGamePressed"),
            ("PPRHD_MainMenu", "continueBtn", "PPRHD_MainMenu", "OnContinuePressed"), ("PPRHD_MainMenu", "loadGameBtn", "PPRHD_MainMenu", "OnLoadPressed"),
            ("PPRHD_MainMenu", "levelSelectBtn", "PPRHD_MainMenu", "OnLevelSelectPressed"), ("PPRHD_MainMenu", "survivalModeBtn", "PPRHD_MainMenu", "OnSurvivalModePressed"),
            ("PPRHD_MainMenu", "loreBtn", "Lore.UI.LoreMap", "TryOpen"), ("PPRHD_MainMenu", "statisticsBtn", "PPRHD_MainMenu", "OnStatisticsPressed"),
            ("PPRHD_MainMenu", "optionsBtn", "Options.UI.OptionsPopup", "Open"), ("PPRHD_MainMenu", "creditsBtn", "PPRHD_MainMenu", "OnCreditsPressed"),
            ("PPRHD_MainMenu", "linkBtn", "PPRHD_MainMenu", "OnOpenLinkPressed"),
            ("UI.MainMenu.LevelsPopup", "PlayButton", "UI.MainMenu.LevelsPopup", "PlaySelectedLevel"),
            ("UI.MainMenu.LevelsPopup", "previousButton", "UI.MainMenu.LevelsPopup", "SwitchLevelNext(false)"),
            ("UI.MainMenu.LevelsPopup", "nextButton", "UI.MainMenu.LevelsPopup", "SwitchLevelNext(true)"),
            ("UI.MainMenu.LevelsPopup", "statisticsButton", "UI.MainMenu.LevelsPopup", "OpenStatistics"),
            ("Survival.UI.SurvivalModeStartPopup", "startRunButton", "Survival.UI.SurvivalModeStartPopup", "OnPressedStart"),
            ("Survival.UI.SurvivalModeStartPopup", "upgradesButton", "Survival.UI.SurvivalModeStartPopup", "OpenSurvivalUpgradesScreen"),
            ("Survival.UI.SurvivalModeStartPopup", "skinsButton", "Survival.UI.SurvivalModeStartPopup", "OpenSkinsSelectionScreen"),
            ("Characters.UI.CharacterSelectionPopup", "closeButton", "Characters.UI.CharacterSelectionPopup", "Close"),
            ("CreditsPopup", "closeButton", "CreditsPopup", "CloseCredits"),
            ("UI.ThanksForPlayingPopup", "wishlistButton", "UI.ThanksForPlayingPopup", "OnPressedWishlist"),
            ("Lore.UI.LoreMap", "nextNewButton", "Lore.UI.LoreMap", "NextNewNode"),
            ("Options.UI.OptionsPopup", "resetProgressButton", "Options.UI.OptionsPopup", "ResetProgress"),
            ("Options.UI.OptionsPopup", "openCustomLanguageButton", "Options.UI.OptionsPopup", "OpenCustomLanguageFolder"),
            ("Options.UI.OptionsPopup", "resetGameplayButton", "Options.UI.OptionsPopup", "ResetGameplay"),
            ("Options.UI.OptionsPopup", "resetAudioButton", "Options.UI.OptionsPopup", "ResetAudio"),
            ("Options.UI.OptionsPopup", "resetMouseButton", "Options.UI.OptionsPopup", "ResetMouseControls"),
            ("Options.UI.OptionsPopup", "resetCameraButton", "Options.UI.OptionsPopup", "ResetCameraControls"),
            ("Options.UI.OptionsPopup", "resetGraphicsButton", "Options.UI.OptionsPopup", "ResetGraphics"),
            ("Options.UI.OptionsPopup", "openSavesButton", "Options.UI.OptionsPopup", "OpenSaves"),
            ("Options.UI.OptionsPopup", "openLogsButton", "Options.UI.OptionsPopup", "OpenLogs"),
            ("Options.UI.OptionsPopup", "openDecalsButton", "Options.UI.OptionsPopup", "OpenDecals"),
            ("PPRHD_UI_PauseGameWindow", "continueButton", "PPRHD_UI_PauseGameWindow", "Continue"),
            ("PPRHD_UI_PauseGameWindow", "restartButton", "PPRHD_UI_PauseGameWindow", "RestartLevel"),
            ("PPRHD_UI_PauseGameWindow", "loadLastSaveButton", "PPRHD_UI_PauseGameWindow", "LoadLastSave"),
            ("PPRHD_UI_PauseGameWindow", "saveButton", "PPRHD_UI_PauseGameWindow", "Save"),
            ("PPRHD_UI_PauseGameWindow", "changeCharacterButton", "PPRHD_UI_PauseGameWindow", "ChangeCharacter"),
            ("PPRHD_UI_PauseGameWindow", "skillTreeButton", "PPRHD_UI_PauseGameWindow", "OpenSkillTree"),
            ("PPRHD_UI_PauseGameWindow", "windowedButton", "PPRHD_UI_PauseGameWindow", "ChangeWindowed"),
            ("PPRHD_UI_PauseGameWindow", "mainMenuButton", "PPRHD_UI_PauseGameWindow", "GoToMainMenu"),
            ("PPRHD_UI_PauseGameWindow", "debugToggle", "PPRHD_UI_PauseGameWindow", "SwitchDebug"),
            ("PPRHD_UI_GameOverScreen", "loadLastSaveButton", "PPRHD_UI_GameOverScreen", "LoadLastSave"),
            ("PPRHD_UI_GameOverScreen", "restartButton", "PPRHD_UI_GameOverScreen", "RestartLevel"),
            ("PPRHD_UI_GameOverScreen", "mainMenuButton", "PPRHD_UI_GameOverScreen", "MainMenu"),
            ("PPRHD_UI_LevelEndScreen", "buttonsRoot/nextLevelButton", "PPRHD_UI_LevelEndScreen", "NextLevel"),
            ("PPRHD_UI_LevelEndScreen", "buttonsRoot/restartButton", "PPRHD_UI_LevelEndScreen", "Restart"),
            ("PPRHD_UI_LevelEndScreen", "buttonsRoot/skillTreeButton", "PPRHD_UI_LevelEndScreen", "OpenSkillTree"),
            ("PPRHD_UI_LevelEndScreen", "buttonsRoot/mainMenuButton", "PPRHD_UI_LevelEndScreen", "MainMenu"),
            ("PPRHD_UI_LevelEndScreen", "survivalButtonsRoot/restartButton", "PPRHD_UI_LevelEndScreen", "Restart"),
            ("PPRHD_UI_LevelEndScreen", "survivalButtonsRoot/skillTreeButton", "PPRHD_UI_LevelEndScreen", "OpenSkillTree"),
            ("PPRHD_UI_LevelEndScreen", "survivalButtonsRoot/survivalMenuButton", "PPRHD_UI_LevelEndScreen", "SurvivalMenu"),
        };

        // The windows' sliders' ranges as the scenes set them (the code sets the others' when it opens): the window, the
        // slider's path there, its range and whether it takes whole numbers (the volumes are percentages).
        private static readonly (string Window, string Slider, float Min, float Max, bool Whole)[] Sliders =
        {
            ("Options.UI.OptionsPopup", "masterVolume", 0, 100, true), ("Options.UI.OptionsPopup", "musicVolume", 0, 100, true),
            ("Options.UI.OptionsPopup", "sfxVolume", 0, 100, true), ("Options.UI.OptionsPopup", "cinematicsVolume", 0, 100, true),
            ("Options.UI.OptionsPopup", "uiVolume", 0, 100, true), ("Options.UI.OptionsPopup", "maxFps", 30, 240, true),
        };

        // The level requirements prefab PPRHD_info_player_start spawns (its req_setup2): object path, components. The UI
        // comes before the player, whose feedback takes the UI singleton when it wakes.
        private static readonly (string Path, string[] Types)[] Requirements =
        {
            ("Game", new[] { "PPRHD_Game", "PPRHD_ComboMeter", "PPRHD_GoreManager", "PPRHD_AudioMaster", "PPRHD_PowerSystemController",
                "PPRHD_raycasting_tools", "PPRHD_VolumeController", "UnityEngine.Rendering.Volume" }),
            ("UI", new[] { "PPRHD_UI", "PPRHD_UI_manager" }),
            ("UI/Subtitles", new[] { "Subtitles" }),
            ("UI/WeaponInfo", new[] { "PPRHD_UI_WeaponInfo", "UnityEngine.CanvasGroup" }),
            ("UI/StatusEffectOverlay", new[] { "PPRHD_UI_StatusEffectOverlay" }),
            ("UI/LevelTitle", new[] { "LevelTitle", "TMPro.TextMeshProUGUI", "Febucci.UI.TextAnimator_TMP", "Febucci.UI.TypewriterByCharacter" }),
            ("UI/GameplayUI", new[] { "UI.GameplayUI" }),
            ("UI/GameplayUI/LoreHudButton", new[] { "Lore.UI.LoreHudButton", "UnityEngine.CanvasGroup" }),
            ("UI/RadialMenu", new[] { "UI.RadialMenu" }),
            ("UI/PauseWindow", new[] { "PPRHD_UI_PauseGameWindow" }),
            ("UI/GameOverScreen", new[] { "PPRHD_UI_GameOverScreen" }),
            ("UI/LevelEndScreen", new[] { "PPRHD_UI_LevelEndScreen" }),
            ("UI/Reading", new[] { "PPRHD_UI_Reading" }),
            ("UI/Cinematic", new[] { "UI.CinematicUI" }),
            ("UI/ShopPopup", new[] { "Shop.UI.ShopPopup" }),
            ("UI/OptionsPopup", new[] { "Options.UI.OptionsPopup" }),
            ("Shop", new[] { "Shop.ShopLevelObject" }),
            ("UI/SavingIndicator", new[] { "Saves.UI.SavingIndicator", "UnityEngine.CanvasGroup" }),
            ("UI/SavingIndicator/Text", new[] { "TMPro.TextMeshProUGUI" }),
            ("Player", new[] { "PPRHD_player_locomotion_rb", "UnityEngine.Rigidbody", "UnityEngine.CapsuleCollider", "UnityEngine.InputSystem.PlayerInput",
                "PPRHD_Player_Health", "MELDEVO_StatusEffectManager", "Gameplay.Armor", "PPRHD_player_inventory", "PPRHD_player_feedback",
                "PPRHD_PlayerStaminaController", "PPRHD_PlayerMana", "PPRHD_GrabIt", "PPRHD_PlayerProxy",
                "PPRHD_player_weapon_manager", "PPRHD_player_ability_manager" }),
            ("Player/Camera", new[] { "PPRHD_player_camera", "UnityEngine.Camera", "MELDEVO_Camera", "CameraShake.CameraShaker" }),
            ("Player/Camera/Weapons", new[] { "WeaponHolder", "WeaponInputs", "AmmunitionContainer" }),
            // The use collider keeps itself in front of the camera, on an object of its own, with its trigger.
            ("Player/UseCollider", new[] { "PPRHD_UseCollider", "UnityEngine.SphereCollider" }),
        };

        // What a prefab or scene object holds besides its serialized fields, found by the game's GetComponent* calls:
        // per component type name (base types count too), object paths under it ("." is the object) and their components.
        private static readonly Dictionary<string, (string Path, string[] Types)[]> Parts = new Dictionary<string, (string Path, string[] Types)[]>
        {
            ["LoadingScreen"] = new[]
            {
                ("HoldKeyView", new[] { "Controls.UI.HoldKeyView", "UnityEngine.CanvasGroup" }),
                ("LoadingTipsView", new[] { "Controls.UI.LoadingTipsView" }),
                ("levelIntroStory", new[] { "Febucci.UI.TextAnimator_TMP", "Febucci.UI.TypewriterByCharacter" }),
            },
            ["DialogPopupBase"] = new[]
            {
                ("Layout", new[] { "UnityEngine.UI.VerticalLayoutGroup" }),
                ("Layout/Buttons", new[] { "UnityEngine.UI.HorizontalLayoutGroup" }),
                ("Layout/Buttons/Button", new[] { "UI.Dialogs.Base.DialogPopupButton", "UnityEngine.UI.Button" }),
                ("Layout/Buttons/Button/Text", new[] { "TMPro.TextMeshProUGUI" }),
                ("Layout/Buttons/Button/Key", new[] { "Controls.UI.GameKeyView" }),
                ("HoldKeyView", new[] { "Controls.UI.HoldKeyView", "UnityEngine.CanvasGroup" }),
            },
            ["FadePanelWholeGame"] = new[] { (".", new[] { "UnityEngine.CanvasGroup" }) },
            ["FeedbackPanel"] = new[] { (".", new[] { "UnityEngine.CanvasGroup", "UnityEngine.UI.Image" }) },
            ["UINotification"] = new[] { (".", new[] { "UnityEngine.CanvasGroup" }), ("Text", new[] { "TMPro.TextMeshProUGUI" }) },
            ["GameKeyView"] = new[] { ("Text", new[] { "TMPro.TextMeshProUGUI" }), ("Icon", new[] { "UnityEngine.UI.Image" }) },
            ["LoreMap"] = new[]
            {
                ("Info", new[] { "Lore.UI.LoreNodeInfo" }),
                // A few map nodes (the map's real nodes are scene content not in the repository).
                ("Nodes/lore_node_intro", new[] { "Lore.UI.LoreNode(_id=lore_node_intro,_size=Large,_defaultState=Locked)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_letter_1", new[] { "Lore.UI.LoreNode(_id=lore_node_letter_1)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_cinematic_PPRHD_Release_Credits", new[] { "Lore.UI.LoreNode(_id=lore_node_cinematic_PPRHD_Release_Credits)", "UnityEngine.CanvasGroup" }),
                // The nodes the game unlocks by name: the shop and its clips, the weapons and the pencil's modes, the healing ability,
                // the map, the cinematics.
                ("Nodes/lore_node_shop", new[] { "Lore.UI.LoreNode(_id=lore_node_shop)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_clips", new[] { "Lore.UI.LoreNode(_id=lore_node_clips)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_pistol", new[] { "Lore.UI.LoreNode(_id=lore_node_pistol)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_shotgun", new[] { "Lore.UI.LoreNode(_id=lore_node_shotgun)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_healing_ability", new[] { "Lore.UI.LoreNode(_id=lore_node_healing_ability)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_map", new[] { "Lore.UI.LoreNode(_id=lore_node_map)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_machinegun", new[] { "Lore.UI.LoreNode(_id=lore_node_machinegun)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_railgun", new[] { "Lore.UI.LoreNode(_id=lore_node_railgun)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_minirocket_launcher", new[] { "Lore.UI.LoreNode(_id=lore_node_minirocket_launcher)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_nuke", new[] { "Lore.UI.LoreNode(_id=lore_node_nuke)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_pencil_808_gameplay", new[] { "Lore.UI.LoreNode(_id=lore_node_pencil_808_gameplay)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_pencil_808_gameplay_bombs", new[] { "Lore.UI.LoreNode(_id=lore_node_pencil_808_gameplay_bombs)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_pencil_808_eraser", new[] { "Lore.UI.LoreNode(_id=lore_node_pencil_808_eraser)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_cinematic_PPRHD_Cinem_Intro", new[] { "Lore.UI.LoreNode(_id=lore_node_cinematic_PPRHD_Cinem_Intro)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_cinematic_PPRHD_Cinem_Interlude_3", new[] { "Lore.UI.LoreNode(_id=lore_node_cinematic_PPRHD_Cinem_Interlude_3)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_cinematic_PPRHD_Cinem_Interlude_5", new[] { "Lore.UI.LoreNode(_id=lore_node_cinematic_PPRHD_Cinem_Interlude_5)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_cinematic_PPRHD_Cinem_lvl_5_logs_lore", new[] { "Lore.UI.LoreNode(_id=lore_node_cinematic_PPRHD_Cinem_lvl_5_logs_lore)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_cinematic_PPRHD_Cinem_lvl_6_start", new[] { "Lore.UI.LoreNode(_id=lore_node_cinematic_PPRHD_Cinem_lvl_6_start)", "UnityEngine.CanvasGroup" }),
                ("Nodes/lore_node_cinematic_PPRHD_Cinem_Final", new[] { "Lore.UI.LoreNode(_id=lore_node_cinematic_PPRHD_Cinem_Final)", "UnityEngine.CanvasGroup" }),
            },
            ["ShopPopup"] = new[] { ("Items/ShopItemView", new[] { "Shop.UI.ShopItemView" }) },
            ["SkillTree"] = new[]
            {
                ("Info", new[] { "UI.Skills.SkillNodeInfo" }),
                // A few skill nodes (the tree's real nodes are prefab content not in the repository), each with its tints (before
                // the node, which holds them).
                ("campaignSkills/Player_Health_Max_Upgrade", new[] { "Tint.SkillNodeUITint(_tints=Enough|NotEnough)", "UI.Skills.SkillNode(_config=Player_Health_Max_Upgrade,_statType=Player_Health_Max_Upgrade)", "UnityEngine.CanvasGroup" }),
                ("campaignSkills/ObjectsPickup_Perk", new[] { "Tint.SkillNodeUITint(_tints=Enough|NotEnough)", "UI.Skills.SkillNode(_config=ObjectsPickup_Perk,_statType=ObjectsPickup_Perk)", "UnityEngine.CanvasGroup" }),
                // The perk that puts the gold clip in the shops.
                ("campaignSkills/NormalClips_SkillPointsInShop_Perk", new[] { "Tint.SkillNodeUITint(_tints=Enough|NotEnough)", "UI.Skills.SkillNode(_config=NormalClips_SkillPointsInShop_Perk,_statType=NormalClips_SkillPointsInShop_Perk)", "UnityEngine.CanvasGroup" }),
                ("survivalSkills/surv_player_speed", new[] { "Tint.SkillNodeUITint(_tints=Enough|NotEnough)", "UI.Skills.SkillNode(_config=surv_player_speed,_statType=surv_player_speed)", "UnityEngine.CanvasGroup" }),
            },
            ["RadialMenu"] = new[] { (".", new[] { "UnityEngine.CanvasGroup" }), ("Sectors/RadialMenuSector", new[] { "UI.RadialMenuSector" }) },
            ["PPRHD_UI"] = new[]
            {
                ("StoryTriggerText", new[] { "Controls.UI.GlyphHelper" }),
                ("ComboUiPanel", new[] { "UnityEngine.CanvasGroup" }),
                ("DevOptionsPopup", new[] { "Options.UI.DevOptionsPopup" }),
                // The HUD's health and armor numbers and a key card icon per key colour, shown while the player holds that key.
                ("HealthIndicator", new[] { "TMPro.TextMeshProUGUI", "Gameplay.UI.PlayerHealthIndicator(_targetGraphics=.)" }),
                ("ArmorIndicator", new[] { "TMPro.TextMeshProUGUI", "Gameplay.UI.PlayerArmorIndicator" }),
                ("Keys/BlueKey", new[] { "UnityEngine.UI.Image", "Gameplay.UI.PlayerKeyIndicator(_keyType=key_blue,_icon=.)" }),
                ("Keys/RedKey", new[] { "UnityEngine.UI.Image", "Gameplay.UI.PlayerKeyIndicator(_keyType=key_red,_icon=.)" }),
                ("Keys/YellowKey", new[] { "UnityEngine.UI.Image", "Gameplay.UI.PlayerKeyIndicator(_keyType=key_yellow,_icon=.)" }),
            },
            // The HUD's boss bar shakes its slider when the boss is hurt.
            ["BossHealth"] = new[] { ("bar", new[] { "UnityEngine.UI.Slider", "SimpleShaker" }) },
            ["MELDEVO_UI_MessageText_Story"] = new[] { (".", new[] { "TMPro.TextMeshProUGUI", "Controls.UI.GlyphHelper" }) },
            ["MELDEVO_UI_Flash"] = new[] { (".", new[] { "UnityEngine.CanvasGroup", "UnityEngine.UI.Image" }) },
            ["LevelTargetsPanel"] = new[]
            {
                ("markersContainer", new[] { "UnityEngine.CanvasGroup" }),
                ("markersContainer/LevelTargetMarker", new[] { "Gameplay.UI.LevelTargetMarker" }),
                ("hintsContainer/LevelTargetHint", new[] { "Gameplay.UI.LevelTargetHint" }),
            },
            ["MapManager.markerPrefab"] = new[] { (".", new[] { "MapMarkerUIInstance", "UnityEngine.CanvasGroup", "UnityEngine.UI.Image" }) },
            ["ScrollingLog.logTextPrefab"] = new[] { (".", new[] { "TMPro.TextMeshProUGUI", "UnityEngine.CanvasGroup" }) },
            ["MELDEVO_button.PressableObject"] = new[] { (".", new[] { "UnityEngine.MeshRenderer", "DG.Tweening.DOTweenAnimation" }) },
            ["PPRHD_Door"] = new[] { (".", new[] { "UnityEngine.AI.NavMeshObstacle" }) },
            ["MELDEVO_Trigger"] = new[] { (".", new[] { "UnityEngine.MeshRenderer" }) },
            ["PPRHD_LightFlicker"] = new[] { (".", new[] { "UnityEngine.Light" }) },
            // The subtitles' own line of text.
            ["Subtitles"] = new[] { ("Text", new[] { "TMPro.TextMeshProUGUI" }) },
            ["CinematicUI"] = new[]
            {
                (".", new[] { "UnityEngine.Video.VideoPlayer", "UnityEngine.AudioSource" }),
                ("HoldKeyView", new[] { "Controls.UI.HoldKeyView", "UnityEngine.CanvasGroup" }),
            },
            ["SavedGamesPopup"] = new[] { ("Items/SavePopupItem", new[] { "SavePopupItem" }) },
            ["LoadSaveDialog"] = new[] { ("Screenshot", new[] { "ScreenshotUI" }) },
            ["CharacterSelectionPopup"] = new[]
            {
                (".", new[] { "UnityEngine.CanvasGroup" }),
                ("Grid", new[] { "CharactersGrid" }),
                ("Grid/CharacterGridView", new[] { "CharacterGridView" }),
                ("Info", new[] { "CharacterInfo" }),
            },
            ["CharacterGridView"] = new[] { (".", new[] { "UnityEngine.UI.Button" }), ("Name", new[] { "TMPro.TextMeshProUGUI" }) },
            // The survival popup's mode tabs, each on its own button.
            ["SurvivalModeStartPopup"] = new[]
            {
                ("Tabs/Classic", new[] { "UnityEngine.UI.Button", "Survival.UI.SurvivalModeTab(_type=Classic,_button=.)" }),
                ("Tabs/Waves", new[] { "UnityEngine.UI.Button", "Survival.UI.SurvivalModeTab(_type=Waves,_button=.)" }),
            },
            // The survival level-up popup's rewards: a reward card (a button) the container copies per reward.
            ["SurvivalModeLevelUpPopup"] = new[]
            {
                ("Rewards", new[] { "Items.RewardsContainerView" }),
                ("Rewards/RewardView", new[] { "Items.RewardView", "UnityEngine.UI.Button" }),
            },
            ["LevelsPopup"] = new[] { ("Items/LevelsPopupItem", new[] { "LevelsPopupItem" }) },
            // The survival start popup's upgrades open the skill tree, which the main menu holds too.
            ["PPRHD_MainMenu"] = new[] { ("SkillTree", new[] { "UI.Skills.SkillTree" }) },
            // The options' tabs and pages; a controls page holds a group header and a key row the game copies per key.
            ["OptionsPopup"] = new[]
            {
                ("Tabs/GeneralTab", new[] { "Options.UI.OptionsTab(_type=General)", "UnityEngine.UI.Button" }),
                ("Tabs/KeyboardTab", new[] { "Options.UI.OptionsTab(_type=ControlsKeyboard)", "UnityEngine.UI.Button" }),
                ("Tabs/GamepadTab", new[] { "Options.UI.OptionsTab(_type=ControlsGamepad)", "UnityEngine.UI.Button" }),
                ("GeneralPage", new[] { "Options.UI.OptionsTabContent(_type=General)", "UnityEngine.CanvasGroup" }),
                ("KeyboardPage", new[] { "Options.UI.Tabs.Controls.ControlOptions(_type=ControlsKeyboard,_inputSource=KeyboardAndMouse)", "UnityEngine.CanvasGroup" }),
                ("KeyboardPage/Group", new[] { "Options.UI.Tabs.Controls.GameKeyMapGroupView" }),
                ("KeyboardPage/Group/Text", new[] { "TMPro.TextMeshProUGUI" }),
                ("KeyboardPage/Row", new[] { "Options.UI.Tabs.Controls.GameKeyMapView", "UnityEngine.EventSystems.EventTrigger" }),
                ("GamepadPage", new[] { "Options.UI.Tabs.Controls.ControlOptions(_type=ControlsGamepad,_inputSource=Gamepad)", "UnityEngine.CanvasGroup" }),
                ("GamepadPage/Group", new[] { "Options.UI.Tabs.Controls.GameKeyMapGroupView" }),
                ("GamepadPage/Group/Text", new[] { "TMPro.TextMeshProUGUI" }),
                ("GamepadPage/Row", new[] { "Options.UI.Tabs.Controls.GameKeyMapView", "UnityEngine.EventSystems.EventTrigger" }),
            },
            ["DifficultyPopup"] = new[] { ("Buttons/DifficultyPopupButton", new[] { "DifficultyPopupButton", "UnityEngine.UI.Button" }) },
            ["DifficultyPopupButton"] = new[] { ("Text", new[] { "TMPro.TextMeshProUGUI" }) },
            ["MELDEVO_UI_MessageText"] = new[] { (".", new[] { "TMPro.TextMeshProUGUI" }) },
            ["MapManager"] = new[] { ("mapCamera", new[] { "MinimapCamera" }) },
            ["CharacterConfig._preview"] = new[] { (".", new[] { "Characters.UI.CharacterUIView" }) },
            ["PPRDH_ability_scissors._projectile"] = new[] { (".", new[] { "BoomerangProjectile" }) },
            // The grenade's explosion effect: the particles the explosion plays.
            ["PPRHD_VisualEffectsData.GrenadeExplosion"] = new[] { (".", new[] { "UnityEngine.ParticleSystem" }) },
            // The pencil bomb: a body the throw pushes, its collider and the explosive that blows up.
            ["PPRHD_ability_Pencil_Bombs._grenadePrefab"] = new[] { (".", new[] { "UnityEngine.Rigidbody", "UnityEngine.SphereCollider", "PPRHD_Destructibe_Explosive" }) },
            // The game's audio source (cinematics, tapes); the level's debug windows (IMGUI, each toggled by its key in debug mode during play:
            // F1-F4, F6, F7 here; F5/F9 are quick save/load, F8 the PerfStand window).
            ["PPRHD_Game"] = new[]
            {
                ("Music", new[] { "PPRHD_Music" }),
                ("Audio", new[] { "UnityEngine.AudioSource" }),
                ("ImguiManager", new[] { "ImguiManager" }),
                ("ImguiManager/Cheats", new[] { "PPRHD_Cheats_ImguiMenu(keyCode=F1)" }),
                ("ImguiManager/WeaponCheats", new[] { "WeaponCheatsImguiMenu(keyCode=F2)" }),
                ("ImguiManager/Teleport", new[] { "TeleportImguiMenu(keyCode=F3)" }),
                ("ImguiManager/CombatDirector", new[] { "CombatDirectorImguiMenu(keyCode=F4)" }),
                ("ImguiManager/DebugActions", new[] { "DALDELOR.Scripts.ToolsEngine.ImguiWindows.DebugActionsImguiMenu(keyCode=F6)" }),
                ("ImguiManager/LevelSelector", new[] { "Debug_Level_Selector(keyCode=F7)" }),
            },
        };

        // The clips the start makes (blank placeholders of the game's videos) last a few seconds.
        public const float ClipLength = 5f;

        private static Component s_LoadingScreen;
        private static readonly Dictionary<bool, GameObject> s_Requirements = new Dictionary<bool, GameObject>();

        // Build order: Init (0, the Preloader), ShadersPrewarm (1), Main_Menu, the levels of LevelsConfig, the survival scenes.
        public static void Register()
        {
            foreach (KeyValuePair<string, (string Path, string[] Types)[]> parts in Parts)
            {
                Wire.Parts[parts.Key] = parts.Value;
            }

            SceneManager.RegisterScene(Init, BuildPreloader);
            SceneManager.RegisterScene(Prewarm, BuildPrewarm);
            SceneManager.RegisterScene(MainMenu, BuildMainMenu);
            foreach (string level in Levels().Concat(SurvivalScenes).Distinct())
            {
                SceneManager.RegisterScene(level, BuildLevel);
            }

            ProjectContext.Builder = BuildProjectContext;
            GameDataPickups();
            GameDataEnemies();
            GameDataEffects();
            SavedPrefabs();
        }

        // The saved-objects container's prefabs (its data file holds the ids; the prefabs are built here): the prefab the
        // game spawns under each id, a pickup under its type's number, an enemy under 1 000 000 000 plus its type's number
        // (the Zombie's 0 is no id, and enemy numbers repeat pickup numbers). A spawned one is recreated on load.
        private static void SavedPrefabs()
        {
            Type container = Wire.T("Saves.ToBeSavedContainer");
            Type data = Wire.T("PPRHD_GameData");
            if (container == null || data == null)
            {
                return;
            }

            Object config = Wire.Config(data);
            var prefabs = new Dictionary<int, GameObject>();
            foreach (System.Collections.DictionaryEntry pickup in (System.Collections.IDictionary)Wire.Get(config, "PickUpArchetypes"))
            {
                prefabs[(int)pickup.Key] = (GameObject)pickup.Value;
            }

            foreach (object enemy in (System.Collections.IList)Wire.Get(config, "EnemyArchetypesList"))
            {
                prefabs[1_000_000_000 + (int)Wire.Get(enemy, "EnemyType")] = (GameObject)Wire.Get(enemy, "EnemyPrefab");
            }

            foreach (object info in (System.Collections.IList)Wire.Get(Wire.Config(container), "objectsInfo"))
            {
                Wire.Set(info, "Obj", prefabs.TryGetValue((int)Wire.Get(info, "Id"), out GameObject prefab) ? prefab.GetComponent(Wire.T("Saves.ToBeSaved")) : null);
            }
        }

        // The game data's effect prefabs, which its JSON can't hold: the pooled explosion with its particles, a fire with its
        // particles, and the death wave's ring (its mesh and its collider of cubes).
        private static void GameDataEffects()
        {
            Type data = Wire.T("PPRHD_GameData");
            Object config = data == null ? null : Wire.Config(data);
            Engine.CreatingAssets = true;
            try
            {
                GameObject explosion = Engine.CreatePrefab("Explosion");
                Component blast = Wire.Add(explosion, "PPRHD_Explosion");
                Wire.Set(blast, "VFX", Wire.Obj("VFX", explosion.transform).AddComponent<ParticleSystem>());
                Wire.Set(config, "ExplosionPrefab", explosion);

                GameObject fire = Engine.CreatePrefab("Fire");
                Component flames = Wire.Add(fire, "prop_fire");
                Wire.Set(flames, "particles", Wire.Obj("Particles", fire.transform).AddComponent<ParticleSystem>());
                Wire.Set(config, "FirePrefab", fire);

                GameObject wave = Engine.CreatePrefab("DeathWave");
                GameObject ring = Wire.Obj("Donut", wave.transform);
                ring.AddComponent<MeshFilter>();
                ring.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("HDRP/Lit")) { name = "DeathWave" };
                Component deathWave = Wire.Add(wave, "DALDELOR.Scripts.PPRHD_DeathWave");
                Wire.Set(deathWave, "DonutGenerator", Wire.Add(ring, "DonutGenerator"));
                Wire.Set(deathWave, "DonutCollider", Wire.Add(ring, "DonutCollider"));
                Wire.Set(config, "DeathWave", wave);
            }
            finally
            {
                Engine.CreatingAssets = false;
            }
        }

        // The game data's pickup table, an Odin-serialized dictionary its JSON can't hold: a prefab per pickup type
        // holding the pickup (with its kind's amount) with its trigger collider and rigidbody, as the asset points at.
        private static void GameDataPickups()
        {
            Type data = Wire.T("PPRHD_GameData");
            Type kind = Wire.T("PPRHD_ItemPickupType");
            Type pickup = Wire.T("PPRHD_ItemPickup");
            if (data == null || kind == null || pickup == null || !(Wire.Get(Wire.Config(data), "PickUpArchetypes") is System.Collections.IDictionary table))
            {
                return;
            }

            Engine.CreatingAssets = true;
            try
            {
                foreach (object value in Enum.GetValues(kind))
                {
                    if ((int)value > 0 && !table.Contains(value))
                    {
                        GameObject prefab = Engine.CreatePrefab(value.ToString());
                        Component c = prefab.AddComponent(pickup);
                        Wire.Set(c, "PprhdPickupType", value);
                        Wire.Set(c, "amount", PickupAmounts.TryGetValue(value.ToString(), out float amount) ? amount : 1f);
                        Wire.Fill(c);
                        // Its trigger and body (the pickup reads its rigidbody every fixed step).
                        prefab.AddComponent<SphereCollider>().isTrigger = true;
                        prefab.AddComponent<Rigidbody>();
                        // The trail it shows while it flies (EnableRB switches it).
                        prefab.AddComponent<TrailRenderer>();
                        table[value] = prefab;
                    }
                }
            }
            finally
            {
                Engine.CreatingAssets = false;
            }
        }

        // What a pickup gives, for the kinds whose pickup reads its amount (the others give 1 or a fixed amount): health
        // and armor a quarter of their 100, a shard 5, ammo about a tenth to a quarter of its stock's maximum, blood the 10 a
        // first blood pickup gives.
        private static readonly Dictionary<string, float> PickupAmounts = new Dictionary<string, float>
        {
            ["health"] = 25, ["health_shard"] = 5, ["armorDefault"] = 25, ["pistol_ammo"] = 10, ["shotgun_ammo"] = 5,
            ["ammo_machinegun_mid"] = 50, ["wpn_railgun"] = 5, ["ammo_railgun_mid"] = 5, ["ammo_grenades_small"] = 2,
            ["ammo_rocketlauncher_small"] = 5, ["blood"] = 10,
        };

        // The game data's enemy list (the fallback type, Zombie, when it has none): a prefab with the agent, its health,
        // sensor, token bank user, loot dropper (a coin per kill: the clips survival counts as experience), saved state,
        // navmesh agent, body and collider, an animator on its model with what relays its events, and its states: a chase
        // that ends in the zombie's attack.
        private static void GameDataEnemies()
        {
            Type data = Wire.T("PPRHD_GameData");
            Type reference = Wire.T("EnemyTypeReference");
            Type agent = Wire.T("AI.Behaviours.Zombie");
            Type wrapper = Wire.T("AI.AIStateWrapper");
            if (data == null || reference == null || agent == null || wrapper == null
                || !(Wire.Get(Wire.Config(data), "EnemyArchetypesList") is System.Collections.IList list) || list.Count > 0)
            {
                return;
            }

            Engine.CreatingAssets = true;
            try
            {
                GameObject prefab = Engine.CreatePrefab("Zombie");
                prefab.layer = LayerMask.NameToLayer("PPRHD_AI");
                prefab.AddComponent<Rigidbody>();
                prefab.AddComponent<CapsuleCollider>();
                prefab.AddComponent<UnityEngine.AI.NavMeshAgent>();
                foreach (string part in new[] { "PPRHD_AI_Health", "MELDEVO_AI_Sensor", "PPRHD_TokenBankUser", "Saves.ToBeSaved" })
                {
                    Wire.Fill(Wire.Add(prefab, part));
                }

                Component loot = Wire.Add(prefab, "PPRHD_LootDropper_AI");
                Wire.Set(loot, "spawnCoinOnDeath", true);
                Wire.Fill(loot);
                GameObject model = Wire.Obj("Model", prefab.transform);
                model.AddComponent<Animator>();
                // What relays the model's animation events (the attack's strike) to the agent's attack states.
                Wire.Add(model, "PPRHD_AI_AnimatorMethodsReplicator");
                Component c = prefab.AddComponent(agent);
                var states = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(wrapper));
                foreach (string state in new[] { "AI.States.IdleState", "AI.States.ChaseStateZombie", "AttackStateZombie", "AI.States.PainStateZombie", "AI.States.FallState", "AI.States.WanderAroundState" })
                {
                    Type t = Wire.T(state);
                    if (t != null)
                    {
                        object instance = Activator.CreateInstance(t);
                        if (t.Name == "ChaseStateZombie")
                        {
                            Wire.Set(instance, "NextStateIfChaseFinished", Enum.Parse(Wire.T("PPRHD_AI_State"), "Attack1"));
                        }

                        Wire.Fill(instance);
                        states.Add(Activator.CreateInstance(wrapper, instance));
                    }
                }

                Wire.Set(c, "_states", states);
                Wire.Fill(c);
                object entry = Activator.CreateInstance(reference);
                Wire.Set(entry, "EnemyType", Enum.Parse(Wire.T("PPRHD_EnemyType"), "Zombie"));
                Wire.Set(entry, "EnemyPrefab", prefab);
                list.Add(entry);
            }
            finally
            {
                Engine.CreatingAssets = false;
            }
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
            TextMeshProUGUI text1 = Text(canvas.transform, "Text1", "(preloader text 1)");
            TextMeshProUGUI text2 = Text(canvas.transform, "Text2", "(preloader text 2)");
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
                // The ability prefabs the player spawns: one of each ability class.
                List<Component> abilities = Prefabs("PPRHD_ability_base");
                foreach (Component ability in abilities)
                {
                    // The key each ability's prefab is bound to.
                    string key = AbilityKeys.FirstOrDefault(k => ability.GetType().Name == k.Class).Key;
                    if (key != null)
                    {
                        Wire.Set(ability, "inputKey", Enum.Parse(Wire.T("Controls.GameKey"), key));
                    }

                    AbilityValues(ability);
                    if (ability.GetType().Name == "PPRHD_ability_flashlight")
                    {
                        // The flashlight's light levels: a light object for each level its upgrade reaches (0 to the
                        // upgrade's top level), the ability turns one on at a time.
                        Type stat = Wire.T("Configs.StatConfig");
                        int top = stat == null ? 0 : Wire.ConfigList(stat).Select(c => Wire.Get(c, "Type")?.ToString() == "FlashlightLevel_Upgrade" ? (int)Wire.Get(c, "MaxLevel") : 0).DefaultIfEmpty(0).Max();
                        Engine.CreatingAssets = true;
                        Wire.Set(ability, "_lightLevels", Enumerable.Range(0, top + 1).Select(i =>
                        {
                            GameObject level = Wire.Obj("LightLevel" + i, ability.transform);
                            level.AddComponent<Light>();
                            return level;
                        }).ToList());
                        Engine.CreatingAssets = false;
                    }
                }

                Wire.Set(configsInstaller, "_abilities", abilities);
                Wire.Set(configsInstaller, "_weapons", WeaponPrefabs());
                Wire.Fill(configsInstaller);
                EffectPrefabs();
                // The buff HUD the game loads from Resources (UI/PlayerBuffsHUD).
                Component hud = Wire.Prefab("Gameplay.PlayerBuffsHUD");
                if (hud != null)
                {
                    Resources.Register("UI/PlayerBuffsHUD", hud.gameObject);
                }
                context.ScriptableObjectInstallers.Add(configsInstaller);
            }
        }

        // The abilities bound to a key of their own (GameKey names).
        private static readonly (string Class, string Key)[] AbilityKeys =
        {
            ("PPRHD_ability_flashlight", "Flashlight"),
            ("PPRHD_heal_ability", "Heal"),
            ("PPRHD_leg_kick_ability", "Kick"),
            ("PPRHD_ability_map", "Map"),
            ("PPRHD_ability_Pencil_Erase", "Erase"),
            ("PPRDH_ability_scissors", "Scissors"),
            ("PPRHD_ability_Pencil_Bombs", "Bombs"),
        };

        // What the abilities' prefabs hold besides their key: the flashlight, leg kick and map come unlocked; the
        // flashlight runs beside other abilities (heal and kick work while it is on); the map stays open until its key
        // closes it.
        private static void AbilityValues(Component ability)
        {
            string name = ability.GetType().Name;
            if (name == "PPRHD_ability_flashlight" || name == "PPRHD_leg_kick_ability" || name == "PPRHD_ability_map")
            {
                Wire.Set(ability, "_isUnlockedByDefault", true);
            }

            if (name == "PPRHD_ability_flashlight")
            {
                Wire.Set(ability, "asyncAbility", true);
            }

            if (name == "PPRHD_ability_map")
            {
                Wire.Set(ability, "abilityUseTime", 0f);
                Wire.Set(ability, "abilityCanBeStoppedByInput", true);
            }
        }

        // The weapon prefabs: class, weapon type (its key), slot (keys 1-7 in order), ammo resource and damage type.
        private static readonly (string Class, string Type, int Slot, string Ammo, string Damage)[] Weapons =
        {
            ("PPRHD_WPN_PistolRevolver", "Pistol", 0, "ammo_pistol", "BulletGeneric"),
            ("PPRHD_WPN_Shootable", "Shotgun", 1, "ammo_shotgun", "ShotgunPellet"),
            ("PPRHD_WPN_Shootable", "MachineGun", 2, "ammo_machinegun", "BulletGeneric"),
            ("PPRHD_WPN_Railgun", "RailGun", 3, "ammo_railgun", "Lazer"),
            ("WPN_Grenades", "Grenades", 4, "ammo_grenades", "Grenade"),
            ("MELDEVO_WPN_RocketLauncher", "RocketLauncher", 5, "ammo_rockets", "Explosion"),
            ("PPRHD_WPN_Pencil", "Pencil", 6, "ink", "Eraser"),
            ("MELDEVO_WPN_RocketLauncher", "Nuke", 7, "ammo_nuke", "Explosion"),
        };

        // A prefab per weapon: the weapon's class with its type, slot, ammo and damage, a rigidbody (held weapons are
        // kinematic, thrown ones fall) and an animator.
        private static List<Component> WeaponPrefabs()
        {
            var prefabs = new List<Component>();
            foreach ((string cls, string type, int slot, string ammo, string damage) in Weapons)
            {
                Type t = Wire.T(cls);
                if (t == null)
                {
                    continue;
                }

                GameObject prefab = Engine.CreatePrefab("WPN_" + type, typeof(RectTransform));
                Engine.CreatingAssets = true;
                prefab.AddComponent<Rigidbody>();
                prefab.AddComponent<Animator>();
                Component weapon = prefab.AddComponent(t);
                Wire.Set(weapon, "myWeaponType", Enum.Parse(Wire.T("PPRHD_weapon_type"), type));
                Wire.Set(weapon, "slotNumber", slot);
                Wire.Set(weapon, "myAmmoType", Enum.Parse(Wire.T("PPRHD_ResourceType"), ammo));
                Wire.Set(weapon, "myDamageType", Enum.Parse(Wire.T("PPRHD_damage_type"), damage));
                // The machine gun fires while the trigger is held.
                Wire.Set(weapon, "singleShot", type != "MachineGun");
                if (t.GetField("projectile") != null)
                {
                    // What a shootable fires: a player projectile with its body and collider.
                    GameObject projectile = Engine.CreatePrefab("PRJ_" + type, typeof(RectTransform));
                    projectile.AddComponent<Rigidbody>();
                    projectile.AddComponent<SphereCollider>();
                    Wire.Fill(Wire.Add(projectile, "DALDELOR.Scripts.Weapons.MELDEVO_PRJ_Player_base"));
                    Wire.Set(weapon, "projectile", projectile);
                }

                if (t.GetField("grenadeProjectile") != null)
                {
                    // What the grenade launcher throws: a grenade with its body and collider.
                    GameObject grenade = Engine.CreatePrefab("PRJ_" + type, typeof(RectTransform));
                    grenade.AddComponent<Rigidbody>();
                    grenade.AddComponent<SphereCollider>();
                    Wire.Fill(Wire.Add(grenade, "GrenadeProjectile"));
                    Wire.Set(weapon, "grenadeProjectile", grenade);
                }

                Wire.Fill(weapon);
                Engine.CreatingAssets = false;
                prefabs.Add(weapon);
            }

            return prefabs;
        }

        // The visual effects data's prefab lists (blood puddles, decals, blood on screen ...) hold a prefab each, with
        // what the game looks up on it.
        private static void EffectPrefabs()
        {
            Type data = Wire.T("PPRHD_VisualEffectsData");
            Object effects = data == null ? null : Wire.Config(data);
            foreach (System.Reflection.FieldInfo f in data == null ? Enumerable.Empty<System.Reflection.FieldInfo>() : Wire.SerializedFields(data))
            {
                if (f.FieldType != typeof(List<GameObject>) || (f.GetValue(effects) as List<GameObject>)?.Count > 0)
                {
                    continue;
                }

                GameObject prefab = Engine.CreatePrefab(f.Name, typeof(RectTransform));
                if (f.Name == "UI_BloodOnScreen")
                {
                    Engine.CreatingAssets = true;
                    prefab.AddComponent<UnityEngine.UI.Image>();
                    Wire.Add(prefab, "PPRHD_UI_BloodOnScreenElement");
                    Engine.CreatingAssets = false;
                }

                f.SetValue(effects, new List<GameObject> { prefab });
            }

            // The damage outcomes' default gibs and each body part's gore pack (what a kill spawns) hold a prefab each:
            // meat gibs, as the gore manager counts them, with a PoolEntry (so it spawns them from the pool).
            object outcomes = Wire.T("MELDEVO_DamageTypeOutcomes") is Type outcomesType ? Wire.Config(outcomesType) : null;
            var gore = new List<(string Name, System.Collections.IList List)> { ("Gibs", Wire.Get(outcomes, "DefaultGibs") as System.Collections.IList) };
            foreach (object outcome in Wire.Get(outcomes, "DamageTypeOutcomes") as System.Collections.IList ?? new List<object>())
            {
                foreach (object part in Wire.Get(outcome, "BodyPartOutcomesList") as System.Collections.IList ?? new List<object>())
                {
                    gore.Add(("GorePack", Wire.Get(part, "OutcomesToSpawn") as System.Collections.IList));
                }
            }

            foreach ((string name, System.Collections.IList list) in gore.Where(g => g.List != null && g.List.Count == 0))
            {
                GameObject prefab = Engine.CreatePrefab(name, typeof(RectTransform));
                Engine.CreatingAssets = true;
                Component gibs = Wire.Add(prefab, "PPRHD_Gibs");
                Wire.Set(gibs, "GoreObjectType", Enum.Parse(Wire.T("PPRHD_GoreType"), "GIBS_Meat"));
                Wire.Fill(gibs);
                Wire.Add(prefab, "PoolEntry");
                Engine.CreatingAssets = false;
                list.Add(prefab);
            }
        }

        // A filled prefab of each concrete game class deriving from the named one, in name order.
        private static List<Component> Prefabs(string baseType)
        {
            Type type = Wire.T(baseType);
            return type == null ? new List<Component>() : Wire.GameTypes().Where(t => type.IsAssignableFrom(t) && !t.IsAbstract)
                .OrderBy(t => t.FullName, StringComparer.Ordinal).Select(t => Wire.Prefab(t.FullName)).ToList();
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
            Engine.ActivateScene(new[] { context }.Concat(roots).ToArray());
        }

        private static void BuildPrewarm(Scene scene)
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
            foreach (string window in MenuWindows)
            {
                Wire.Fill(Wire.Make(window, canvas.transform));
            }

            Complete(canvas);
            WindowsWired(canvas);
            GameObject context = Context();
            Component installer = Wire.Add(context, "Installers.MainMenuInstaller");
            Wire.Set(installer, "canvas", canvas);
            Hook(installer, context.GetComponent<SceneContext>());
            // The scene's event system (the windows clear its selection; a key row's press does too).
            GameObject events = Wire.Obj("EventSystem");
            events.AddComponent<UnityEngine.EventSystems.EventSystem>();
            Activate(context, canvas, SceneStates(MenuStates), events);
        }

        // The buttons and sliders of the windows under the root (a scene's canvas, a prefab), as Buttons and Sliders give them.
        private static void WindowsWired(GameObject root)
        {
            foreach ((string windowName, string path, string typeName, string method) in Buttons)
            {
                Component window = Under(root, windowName);
                Component target = Under(root, typeName);
                if (window == null || target == null)
                {
                    continue;
                }

                GameObject go = PathUnder(window.transform, path);
                if (go.GetComponent<UnityEngine.UI.Selectable>() == null)
                {
                    go.AddComponent<UnityEngine.UI.Button>();
                }

                var call = go.AddComponent<PersistentCall>();
                call.Target = target;
                call.Method = method.Split('(')[0];
                call.Argument = method.Contains('(') ? method.Split('(', ')')[1] : "";
                call.Listen();
            }

            foreach ((string windowName, string path, float min, float max, bool whole) in Sliders)
            {
                Component window = Under(root, windowName);
                var slider = window == null ? null : PathUnder(window.transform, path).GetComponent<UnityEngine.UI.Slider>();
                if (slider != null)
                {
                    slider.minValue = min;
                    slider.maxValue = max;
                    slider.wholeNumbers = whole;
                }
            }
        }

        private static Component Under(GameObject root, string typeName)
        {
            Type type = Wire.T(typeName);
            return type == null ? null : root.GetComponentInChildren(type, true);
        }

        // The object at the path under the parent, made where missing.
        private static GameObject PathUnder(Transform parent, string path)
        {
            foreach (string part in path.Split('/'))
            {
                parent = parent.Find(part) ?? Wire.Obj(part, parent).transform;
            }

            return parent.gameObject;
        }

        // Whatever the components under the root inject from the scene (a game MonoBehaviour type) gets an object
        // there too, until nothing is missing; the types given as elsewhere are held by another object of the scene.
        private static void Complete(GameObject root, params Type[] elsewhere)
        {
            var failed = new HashSet<Type>(elsewhere.Where(t => t != null));
            for (int pass = 0; pass < 10; pass++)
            {
                var present = new HashSet<Type>(root.GetComponentsInChildren<MonoBehaviour>(true).Select(c => c.GetType()));
                var missing = present.Where(t => t.Assembly == Wire.Game).SelectMany(InjectedComponents)
                    .Where(t => !present.Any(t.IsAssignableFrom) && !failed.Contains(t)).Distinct().ToList();
                if (missing.Count == 0)
                {
                    return;
                }

                foreach (Type type in missing)
                {
                    GameObject go = Wire.Obj(type.Name, root.transform);
                    Component c = go.AddComponent(type);
                    if (c == null)
                    {
                        failed.Add(type);
                        Object.Destroy(go);
                        continue;
                    }

                    Wire.Fill(c);
                }
            }
        }

        private static GameObject SceneStates(string[] states)
        {
            GameObject root = Wire.Obj("GameStates");
            foreach (string state in states)
            {
                Wire.Fill(Wire.Make(state, root.transform));
            }

            return root;
        }

        // The scene components a game component injects: its [Inject] fields and properties of a concrete game
        // MonoBehaviour type, or of an interface only one IBindable game MonoBehaviour implements (as CursorUI for
        // ICursorUI); game states and what the ProjectInstaller's prefabs give are left to the project.
        private static IEnumerable<Type> InjectedComponents(Type type)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t.Assembly == Wire.Game; t = t.BaseType)
            {
                IEnumerable<Type> wanted = t.GetFields(all).Where(f => f.IsDefined(typeof(InjectAttribute), true)).Select(f => f.FieldType)
                    .Concat(t.GetProperties(all).Where(p => p.IsDefined(typeof(InjectAttribute), true)).Select(p => p.PropertyType));
                foreach (Type w in wanted)
                {
                    Type concrete = w.IsInterface ? Bindable(w) : w;
                    if (concrete != null && concrete.Assembly == Wire.Game && typeof(MonoBehaviour).IsAssignableFrom(concrete) && !concrete.IsAbstract
                        && !IsGameState(concrete) && !FromProject(concrete))
                    {
                        yield return concrete;
                    }
                }
            }
        }

        private static Type Bindable(Type contract)
        {
            Type bindable = Wire.T("Installers.Base.IBindable");
            Type[] found = Wire.GameTypes().Where(t => contract.IsAssignableFrom(t) && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract
                                                       && bindable != null && bindable.IsAssignableFrom(t)).ToArray();
            return found.Length == 1 ? found[0] : null;
        }

        private static bool FromProject(Type type)
        {
            Type installer = Wire.T("Installers.ProjectInstaller");
            return installer != null && Wire.SerializedFields(installer).Any(f => f.FieldType.IsAssignableFrom(type) && f.FieldType != typeof(GameObject));
        }

        private static bool IsGameState(Type type)
        {
            Type state = Wire.T("StateMachine.GameState");
            return state != null && state.IsAssignableFrom(type);
        }

        // The requirements of a campaign level, or of a survival scene: the same objects, with the survival mode's
        // component switched on only in the latter (in a campaign level it stays, disabled, for those that inject it).
        private static GameObject RequirementsPrefab(bool survival)
        {
            // A prefab made before an Engine.Reset is destroyed with everything else, and is made again.
            if (s_Requirements.TryGetValue(survival, out GameObject known) && known != null)
            {
                return known;
            }

            GameObject requirements = Engine.CreatePrefab("LevelRequirements", typeof(RectTransform));
            s_Requirements[survival] = requirements;
            var made = new List<Component>();
            Engine.CreatingAssets = true;
            try
            {
                foreach ((string path, string[] types) in Requirements)
                {
                    Transform parent = requirements.transform;
                    foreach (string part in path.Split('/'))
                    {
                        parent = parent.Find(part) ?? Wire.Obj(part, parent).transform;
                    }

                    made.AddRange(types.Select(t => Wire.Add(parent.gameObject, t)).Where(c => c != null && c.GetType().Assembly == Wire.Game));
                }

                made.ForEach(c => Wire.Fill(c));
                // The level start holds the level's LevelStates (its LevelInstaller binds it), not the requirements.
                Complete(requirements, Wire.T("Gameplay.LevelStates"));
                RequirementsValues(requirements);
                WindowsWired(requirements);
                DebugActions(requirements);
                foreach (MonoBehaviour mode in requirements.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.GetType().FullName == "Survival.SurvivalMode"))
                {
                    mode.enabled = survival;
                }

                // As a prefab is saved: its windows inactive until opened (their OnEnable would run before injection).
                Type window = Wire.T("UI.Base.BaseWindow");
                foreach (Component c in requirements.GetComponentsInChildren(window ?? typeof(Canvas), true))
                {
                    c.gameObject.SetActive(false);
                }
            }
            finally
            {
                Engine.CreatingAssets = false;
            }

            return requirements;
        }

        // Values the requirements prefab's components hold in the editor: the pencil bar's dots, the player's armor, the main camera's tag, the credits' video, the level end's character unlock roots, the map's compute shader, the psycho mode's volume profile (film grain
        // and colour filter), its images and colours.
        private static void RequirementsValues(GameObject requirements)
        {
            // The pencil bar's dots: one image per dot.
            foreach (Component bar in requirements.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.GetType().Name == "PPRHD_ResourceBarDots"))
            {
                int count = (int)Wire.Get(bar, "numberOfDots");
                Wire.Set(bar, "dots", Enumerable.Range(0, count).Select(i => Wire.Obj("dot" + i, bar.transform).AddComponent<UnityEngine.UI.Image>()).ToArray());
            }

            // The player starts without armor (armor pickups give it).
            Component armor = requirements.transform.Find("Player")?.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().FullName == "Gameplay.Armor");
            Wire.Set(armor, "_startAmount", 0f);

            // The player's camera is the main camera (its tag); the player is on the player's layer (ladders test it) with the
            // player's tag (hazards test it); the use collider is a trigger.
            Transform camera = requirements.transform.Find("Player/Camera");
            if (camera != null)
            {
                camera.gameObject.tag = "MainCamera";
                camera.parent.gameObject.layer = LayerMask.NameToLayer("PPRHD_Player");
                camera.parent.gameObject.tag = "PPRHD_PlayerTag";
                camera.parent.Find("UseCollider").GetComponent<Collider>().isTrigger = true;
            }

            // The credits' video player holds the credits video: a blank clip that lasts ClipLength seconds.
            Component credits = requirements.GetComponentsInChildren<MonoBehaviour>(true).FirstOrDefault(c => c.GetType().Name == "CreditsPopup");
            if (Wire.Get(credits, "_videoPlayer") is UnityEngine.Video.VideoPlayer video)
            {
                video.clip = new UnityEngine.Video.VideoClip { name = "PPRHD_Release_Credits", length = ClipLength };
            }

            // The level end's character unlock roots: one per character of CharactersConfigs, its name on it.
            Component end = requirements.GetComponentsInChildren<MonoBehaviour>(true).FirstOrDefault(c => c.GetType().Name == "PPRHD_UI_LevelEndScreen");
            Type unlock = end?.GetType().GetNestedType("CharacterUnlockRoot");
            if (unlock != null && Wire.Get(Wire.Config(Wire.T("Characters.CharactersConfigs")), "_configs") is System.Collections.IEnumerable characters)
            {
                foreach (object type in characters.Cast<object>().Select(c => Wire.Get(c, "_type")))
                {
                    GameObject root = Wire.Obj("CharacterUnlock" + type, end.transform);
                    root.AddComponent<TextMeshProUGUI>();
                    Wire.Set(Wire.Add(root, "Localization.UI.LocalizedText"), "_token", "charactertype_" + type.ToString().ToLowerInvariant());
                    root.SetActive(false);
                    object entry = Activator.CreateInstance(unlock);
                    Wire.Set(entry, "type", type);
                    Wire.Set(entry, "root", root);
                    ((System.Collections.IList)Wire.Get(end, "_characterUnlockRoots")).Add(entry);
                }
            }

            Component map = requirements.GetComponentsInChildren<MonoBehaviour>(true).FirstOrDefault(c => c.GetType().Name == "MapManager");
            Wire.Set(map, "mapComputeShader", new ComputeShader { name = "MapCompute" });
            Component volume = requirements.GetComponentsInChildren<MonoBehaviour>(true).FirstOrDefault(c => c.GetType().Name == "PPRHD_VolumeController");
            if (volume != null)
            {
                var psyco = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
                psyco.name = "Psyco";
                psyco.components.Add(ScriptableObject.CreateInstance<UnityEngine.Rendering.HighDefinition.FilmGrain>());
                psyco.components.Add(ScriptableObject.CreateInstance<UnityEngine.Rendering.HighDefinition.ColorAdjustments>());
                Wire.Set(volume, "Psyco", psyco);
                var image = new Texture2D(4, 4) { name = "psyco" };
                Wire.Set(volume, "PsycoModeImages", new[] { Sprite.Create(image, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)) });
                Wire.Set(volume, "PsycoModeColors", new[] { Color.red, Color.green, Color.blue });
            }
        }

        // The debug actions window's list: an asset of each debug action class, in name order; the kill action takes the
        // enemies' layer.
        private static void DebugActions(GameObject requirements)
        {
            Type action = Wire.T("DALDELOR.Scripts.ToolsEngine.ImguiWindows.DebugActions.DebugAction");
            Component menu = Under(requirements, "DALDELOR.Scripts.ToolsEngine.ImguiWindows.DebugActionsImguiMenu");
            if (action == null || menu == null)
            {
                return;
            }

            var actions = Wire.GameTypes().Where(t => action.IsAssignableFrom(t) && t != action && !t.IsAbstract).OrderBy(t => t.FullName, StringComparer.Ordinal)
                .Select(t =>
                {
                    ScriptableObject asset = ScriptableObject.CreateInstance(t);
                    asset.name = t.Name;
                    Wire.Fill(asset);
                    return asset;
                }).ToList();
            Wire.Set(actions.FirstOrDefault(a => a.GetType().Name == "KillEnemiesDebugAction"), "enemiesLayerMask", (LayerMask)LayerMask.GetMask("PPRHD_AI"));
            Wire.Set(menu, "debugActions", actions);
        }

        // A level's own content (its geometry is not in the repository): a button, a door and a trigger, the level's
        // targets in that order (state 0 the button, 1 the door, 2 the trigger). It lies under the level start, so it is
        // active when the scene's context injects it (Construct methods look up their children). A survival scene holds
        // only the spawners and the combat director (its fight has no targets).
        private static void LevelContent(GameObject levelStart, bool campaign)
        {
            GameObject content = Wire.Obj("LevelContent", levelStart.transform);
            var targets = new List<object>();
            Type target = Wire.T("Gameplay.LevelStateTarget");
            int state = 0;
            foreach ((string name, string type, string hint) in new[] { ("Button", "MELDEVO_button", "level_hint_button"), ("Door", "PPRHD_Door", "level_hint_door"),
                         ("Trigger", "MELDEVO_Trigger", "level_hint_exit") }.Where(_ => campaign))
            {
                GameObject go = Wire.Obj(name, content.transform);
                go.transform.position = new Vector3(0, 0, 5 * (state + 1));
                go.AddComponent<BoxCollider>().isTrigger = type == "MELDEVO_Trigger";
                Saved(go, name);
                Component c = Wire.Add(go, type);
                if (name == "Trigger")
                {
                    // The exit's trigger ends the level.
                    Wire.Set(c, "LevelEnd", true);
                }

                Wire.Fill(c);
                if (target != null)
                {
                    // Its hint line, and done (used, opened, passed) it moves the level on to the next state.
                    object t = Activator.CreateInstance(target, state, go, false, false);
                    Wire.Set(t, "_hint", hint);
                    Wire.Set(t, "_allowAutoSwitchToNextState", true);
                    targets.Add(t);
                }

                state++;
            }

            Wire.Set(levelStart.GetComponent(Wire.T("Gameplay.LevelStates")), "_targets", targets);

            // An enemy spawner that waits to be told (no spawn on start).
            GameObject spawner = Wire.Obj("Spawner", content.transform);
            spawner.transform.position = new Vector3(0, 0, 20);
            Saved(spawner, "Spawner");
            Component spawn = Wire.Add(spawner, "PPRHD_AI_Spawner");
            Wire.Set(spawn, "EnemyToSpawn", Enum.Parse(Wire.T("PPRHD_EnemyType"), "Zombie"));
            Wire.Set(spawn, "SpawnOnStart", false);
            Wire.Fill(spawn);

            // The combat director on an object of its own, its children the points it spawns at.
            Component director = Wire.Add(Wire.Obj("Director", content.transform), "PPRHD_combat_director");
            for (int i = 0; director != null && i < 2; i++)
            {
                Wire.Obj("SpawnPoint" + (i + 1), director.transform).transform.position = new Vector3(i * 10 - 5, 0, 25);
            }

            Wire.Fill(director);

            // An encounter of two waves of two zombies each, spawned by a group holding that spawner.
            Type wave = Wire.T("EncounterManager.Wave");
            if (spawn != null && wave != null)
            {
                GameObject group = Wire.Obj("SpawnGroup", content.transform);
                Component ai = Wire.Add(group, "PPRHD_AI_Group");
                Component encounter = Wire.Add(Wire.Obj("Encounter", content.transform), "EncounterManager.Encounter");
                Wire.Set(ai, "AISpawners", new List<Component> { spawn });
                Wire.Set(ai, "MyEncounter", encounter);
                Wire.Fill(ai);
                var waves = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(wave));
                for (int i = 0; i < 2; i++)
                {
                    object w = Activator.CreateInstance(wave);
                    Wire.Fill(w);
                    Wire.Set(w, "Index", i);
                    Wire.Set(w, "Amount", 2);
                    Wire.Set(w, "Type", Enum.Parse(Wire.T("PPRHD_EnemyType"), "Zombie"));
                    Wire.Set(w, "SpawnGroup", ai);
                    waves.Add(w);
                }

                Wire.Set(encounter, "waves", waves);
                Wire.Fill(encounter);
            }

            Story.Build(content);
        }

        // A level object's ToBeSaved with its fixed id (its state is saved and loaded under it).
        internal static void Saved(GameObject go, string guid)
        {
            Component saved = Wire.Add(go, "Saves.ToBeSaved");
            Wire.Set(saved, "guid", guid);
            Wire.Fill(saved);
        }

        // A level: the level start (PPRHD_info_player_start with its LevelStates) holding the SceneContext and the
        // LevelInstaller, which looks for the level start in its parents.
        private static void BuildLevel(Scene scene)
        {
            GameObject root = Wire.Obj("PPRHD_info_player_start");
            var context = root.AddComponent<SceneContext>();
            Component installer = Wire.Add(root, "Installers.LevelInstaller");
            Component start = Wire.Add(root, "PPRHD_info_player_start");
            Wire.Fill(Wire.Add(root, "Gameplay.LevelStates"));
            Wire.Set(start, "req_setup2", RequirementsPrefab(SurvivalScenes.Contains(scene.name)));
            // Each level's start names the next level of the campaign (LevelsConfig's order); the last is the final one.
            List<string> levels = Levels().ToList();
            int index = levels.IndexOf(scene.name);
            if (index >= 0)
            {
                Wire.Set(start, "levelNumber", index + 1);
                Wire.Set(start, "NextLevel", index + 1 < levels.Count ? levels[index + 1] : MainMenu);
                Wire.Set(start, "thisLevelIsFinal", index + 1 == levels.Count);
            }

            Wire.Fill(start);
            if (installer != null)
            {
                Hook(installer, context);
            }

            LevelContent(root, !SurvivalScenes.Contains(scene.name));
            GameObject states = SceneStates(LevelStates);
            // The map builder is a scene object that is there when the level initializes (before the context runs).
            GameObject map = scene.name == SurvivalScenes[0] ? SurvivalMap() : null;
            map?.SetActive(true);
            root.SetActive(true);
            states.SetActive(true);
        }

        // The procedural survival level's map builder, with its piece library config (SurvivalMode.BuildMap finds it).
        private static GameObject SurvivalMap()
        {
            Component builder = Wire.Make("Survival.MapGen.SurvivalMapBuilder");
            Wire.Fill(builder);
            MapPieces(Wire.Get(builder, "_config"));
            return builder?.gameObject;
        }

        // The map's piece prefabs (their geometry is not in the repository): name, kind, roles, square size in cells, doors
        // (cell x, z and the way out: 0 +z, 1 +x, 2 -z, 3 -x).
        private static readonly (string Name, string Kind, string Roles, int Size, (int X, int Z, int Dir)[] Doors)[] Pieces =
        {
            ("StartRoom", "Room", "Start", 3, new[] { (1, 2, 0), (2, 1, 1), (1, 0, 2), (0, 1, 3) }),
            ("Room", "Room", "Room, Arena", 2, new[] { (1, 1, 0), (1, 0, 1), (0, 0, 2), (0, 1, 3) }),
            ("Straight", "Corridor", "None", 1, new[] { (0, 0, 2), (0, 0, 0) }),
            ("Turn", "Corridor", "None", 1, new[] { (0, 0, 2), (0, 0, 1) }),
        };

        // The piece library of the map generator's config: a prefab per piece, a SurvivalPiece (sized to the map's grid)
        // with a SurvivalPieceDoor child where the config puts each door of its cells.
        private static void MapPieces(object config)
        {
            Type piece = Wire.T("Survival.MapGen.SurvivalPiece");
            Type door = Wire.T("Survival.MapGen.SurvivalPieceDoor");
            Type box = Wire.T("Survival.MapGen.CellBox");
            MethodInfo rotation = Wire.T("Survival.MapGen.MapGrid")?.GetMethod("RotationOf");
            if (piece == null || door == null || box == null || rotation == null || !(Wire.Get(config, "Pieces") is System.Collections.IList list) || list.Count > 0)
            {
                return;
            }

            Engine.CreatingAssets = true;
            try
            {
                foreach ((string name, string kind, string roles, int size, (int X, int Z, int Dir)[] doors) in Pieces)
                {
                    Component c = Engine.CreatePrefab(name, piece).GetComponent(piece);
                    Wire.Set(c, "Kind", Enum.Parse(Wire.T("Survival.MapGen.MapPieceKind"), kind));
                    Wire.Set(c, "Roles", Enum.Parse(Wire.T("Survival.MapGen.MapRoomRoles"), roles));
                    Wire.Set(c, "MapSized", true);
                    Wire.Set(c, "Footprint", new[] { Activator.CreateInstance(box, Vector3Int.zero, new Vector3Int(size, 1, size)) });
                    foreach ((int x, int z, int dir) in doors)
                    {
                        Transform at = Wire.Obj("Door", c.transform).transform;
                        at.gameObject.AddComponent(door);
                        at.localPosition = (Vector3)piece.GetMethod("DoorPosition").Invoke(c, new[] { new Vector3Int(x, 0, z), dir, 1, config });
                        at.localRotation = (Quaternion)rotation.Invoke(null, new object[] { dir });
                    }

                    list.Add(c);
                }
            }
            finally
            {
                Engine.CreatingAssets = false;
            }
        }
    }
}
