// Jobs from the running game: the start boots to the main menu (as the program does), then the game is driven.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Progress;
using Survival;
using StateMachine;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

namespace Tests
{
    public class BootTests : GameTest
    {
        // Preloader -> loading -> shader prewarm -> loading -> Main_Menu with the main menu open, without errors.
        [Fact]
        public void Boot_GoesThroughTheStatesToTheMainMenu()
        {
            var states = new List<string>();
            Engine.OnUpdate += () =>
            {
                string state = Start.Commands.CurrentState();
                if (state.Length > 0 && (states.Count == 0 || states[states.Count - 1] != state))
                    states.Add(state);
            };

            DiContainer container = BootToMainMenu();

            Assert.Equal(new[] { "LoadingState", "ShadersPrewarmState", "LoadingState", "MainMenuState" }, states);
            Assert.Equal("Main_Menu", SceneManager.GetActiveScene().name);
            Assert.Contains("PPRHD_MainMenu", Start.Commands.OpenWindows());
            Assert.IsType<StateMachine.States.MainMenuState>(container.Resolve<IGameStateMachine>().CurrentState.Value);
            Assert.DoesNotContain(Logged, l => l.StartsWith("Error") || l.StartsWith("Exception"));
        }
    
        private static SurvivalModeResult Run(IGameProfile profile, SurvivalModeType type, float time, int score, int coins, int waves = 0)
        {
            return new SurvivalModeResult
            {
                Type = type,
                Character = profile.SurvivalUpgrades.Character,
                Stats = new SurvivalModeStats(time, score, coins, waves)
            };
        }

        // At start-up the profile service makes the default profile; survival results update the
        // records against the first-record baseline and are saved to Saves/save1.json; the next start loads them back.
        [Fact]
        public void Profile_KeepsSurvivalRecordsAcrossAStart()
        {
            IGameProfilesService profiles = BootToMainMenu().Resolve<IGameProfilesService>();
            IGameProfile profile = profiles.Current;
            Assert.Equal("default", profile.Name);
            Assert.Single(profiles.GameProfiles);

            // Classic: 60000 points in 15 minutes make 60000 * (1 + 15 * 0.05) = 105000; the baseline is 10 coins,
            // 600 s, 50000 points and 75000 final.
            profile.OnNewSurvivalModeResult(Run(profile, SurvivalModeType.Classic, 900f, 60000, 5));
            Assert.Equal(105000f, profile.SurvivalBestStats.FinalScore, 3);
            Assert.Equal(75000f, profile.SurvivalPreviousBestStats.FinalScore, 3);
            Assert.Equal(new SurvivalRecordFlags { Time = true, Score = true, FinalScore = true }, profile.LastSurvivalRecordFlags);
            Assert.Equal(10, profile.SurvivalBestStats.Coins);

            SurvivalModeResult second = Run(profile, SurvivalModeType.Classic, 300f, 100000, 50);
            profile.OnNewSurvivalModeResult(second);
            Assert.Same(second, profile.BestSurvivalModeResult);
            Assert.Equal(new SurvivalRecordFlags { Coins = true, Score = true, FinalScore = true }, profile.LastSurvivalRecordFlags);
            Assert.Equal(900f, profile.SurvivalBestStats.Time);

            // Waves results keep their own records.
            profile.OnNewSurvivalModeResult(Run(profile, SurvivalModeType.Waves, 100f, 10, 1, waves: 7));
            Assert.Same(second, profile.LastSurvivalModeResult);
            Assert.Equal(7, profile.WaveSurvivalRecords.BestStats.Waves);
            Assert.True(profile.WaveSurvivalRecords.LastFlags.Waves);
            string guid = profile.Guid;
            // Quitting waits for the storage's pending writes.
            Start.Commands.Quit();
            Assert.True(File.Exists(Path.Combine(DataFolder, "Saves", "save1.json")));

            Engine.Reset();
            IGameProfile loaded = BootToMainMenu().Resolve<IGameProfilesService>().Current;
            Assert.Equal(guid, loaded.Guid);
            Assert.Equal(125000f, loaded.BestSurvivalModeResult.Stats.FinalScore, 3);
            Assert.Equal(100000, loaded.SurvivalBestStats.Score);
            Assert.Equal(7, loaded.GetBestSurvivalResult(SurvivalModeType.Waves).Stats.Waves.Value);
        }
    
        // The log service keeps errors and forced messages in Logs/logs.txt and drops an error repeating the last.
        [Fact]
        public void LogService_WritesErrorsAndForcedMessages_DroppingRepeats()
        {
            BootToMainMenu();
            string path = Path.Combine(DataFolder, "Logs", "logs.txt");
            Assert.False(File.Exists(path));

            Debug.LogError("door 7 has no key");
            Debug.LogError("door 7 has no key");
            Debug.LogWarning("just a warning");
            Debug.Log("just a note");
            LogService.LogForce("profile saved");
            Debug.LogError("level has no exit");
            Debug.LogError("door 7 has no key");

            string added = File.ReadAllText(path);
            int Count(string text) => added.Split(text).Length - 1;
            Assert.Equal(2, Count("door 7 has no key"));
            Assert.Equal(1, Count("[forced]: profile saved"));
            Assert.Equal(1, Count("level has no exit"));
            Assert.Equal(0, Count("just a"));
            Assert.Equal(4, Count(", version v" + Application.version));
            // Entries are apart by a blank line, each starting with its time stamp.
            Assert.Equal(3, Count("\n\n["));
            Assert.StartsWith("[", added);
        }
    
        // The difficulty chosen through the service is the profile's, and its config shapes the player's slow-mo
        // and each enemy's modifiers (common values, the difficulty's damage, then that enemy's overrides, clamped).
        [Fact]
        public void Difficulty_ChosenForTheProfile_DrivesSlowMoAndEnemyModifiers()
        {
            DiContainer container = BootToMainMenu();
            var difficulties = container.Resolve<Difficulties.IDifficultiesService>();
            IGameProfile profile = container.Resolve<IGameProfilesService>().Current;
            Assert.Equal(new[] { Difficulties.DifficultyType.Story, Difficulties.DifficultyType.Normal, Difficulties.DifficultyType.Hardcore }, difficulties.AvailableDifficulties);

            difficulties.CurrentDifficulty = Difficulties.DifficultyType.Hardcore;
            Assert.Equal(Difficulties.DifficultyType.Hardcore, profile.CurrentDifficulty);
            Configs.Difficulty hardcore = difficulties.CurrentDifficultyConfig;
            Assert.Equal(Difficulties.DifficultyType.Hardcore, hardcore.Type);

            hardcore.PlayerSlowMoMp = 0.5f;
            Assert.Equal(0.6f, Configs.Difficulty.ApplyPlayerSlowMo(0.2f), 4);
            Assert.Equal(1.5f, Configs.Difficulty.ApplyPlayerSlowMo(1.5f));
            hardcore.PlayerSlowMoMp = 2f;
            Assert.Equal(0.01f, Configs.Difficulty.ApplyPlayerSlowMo(0.2f), 4);

            hardcore.EnemyDamageMp = 2f;
            hardcore.Enemies.MoveSpeedMp = 1.2f;
            hardcore.EnemyOverrides.Add(new Difficulties.EnemyModifiersOverride
            {
                Enemy = PPRHD_EnemyType.Brute,
                DamageMp = new Difficulties.ModifierOverride { Enabled = true, Value = 3f },
                HealthMp = new Difficulties.ModifierOverride { Enabled = true, Value = -1f },
            });
            var brute = new Difficulties.EnemyModifiers();
            hardcore.GetEnemyModifiers(PPRHD_EnemyType.Brute, brute);
            Assert.Equal((3f, 1.5f, 0.01f, 1.2f), (brute.DamageMp, brute.DamageOverrideRatio, brute.HealthMp, brute.MoveSpeedMp));
            var zombie = new Difficulties.EnemyModifiers();
            hardcore.GetEnemyModifiers(PPRHD_EnemyType.Zombie, zombie);
            Assert.Equal((2f, 1f, hardcore.Enemies.HealthMp, 1.2f), (zombie.DamageMp, zombie.DamageOverrideRatio, zombie.HealthMp, zombie.MoveSpeedMp));
        }
    
        // Lore nodes on the map unlock, reveal their neighbours and, all unlocked, give the Ghost character; the
        // lore comes back with the profile on the next start. The lore map opens on the newest node, and its next-new
        // button goes to the other new one.
        [Fact]
        public void Lore_UnlocksNodesAndGrantsGhostWhenAllAreOpen()
        {
            DiContainer container = BootToMainMenu();
            var lore = container.Resolve<Lore.ILoreService>();
            IGameProfile profile = container.Resolve<IGameProfilesService>().Current;
            foreach (string id in new[] { "diary", "photo", "tape" })
                lore.GetNodeState(id);
            var unlocked = new List<string>();
            lore.OnNodeUnlocked.Subscribe(n => unlocked.Add(n.Id));

            lore.UnlockNode("diary", new[] { "photo" }, new string[0]);
            lore.UnlockNode("diary", new[] { "tape" }, new string[0]);
            Assert.Equal(new[] { "diary" }, unlocked);
            Assert.Equal(Lore.LoreNodeState.NewlyUnlocked, lore.GetNodeState("diary").Value);
            Assert.Equal(Lore.LoreNodeState.Locked, lore.GetNodeState("photo").Value);
            Assert.Equal(Lore.LoreNodeState.Hidden, lore.GetNodeState("tape").Value);
            Assert.False(lore.IsAllUnlocked);
            Assert.False(profile.IsCharacterUnlocked(Characters.CharacterType.Ghost));

            lore.DiscoverNode("diary");
            Assert.Equal(Lore.LoreNodeState.Unlocked, lore.GetNodeState("diary").Value);
            lore.UnlockNode("photo", new string[0], new[] { "tape" });
            Assert.Equal(3, lore.UnlockedMapNodesCount);
            Assert.True(lore.MapNodesCount > 3);
            // The main menu's lore map holds more nodes, so the reward waits for the rest, each unlocked on the map as the
            // game does (the large intro node too).
            Assert.False(lore.IsAllUnlocked);
            Assert.False(profile.IsCharacterUnlocked(Characters.CharacterType.Ghost));
            foreach (string line in new[] { "call LoreMap UnlockNode lore_node_shop", "call LoreMap UnlockNode lore_node_pistol", "call LoreMap TryOpen", "wait 1",
                         "click nextNewButton", "press Return" })
                Start.Commands.Execute(line);
            Assert.Equal("The shop", Object.FindObjectOfType<Lore.UI.LoreNodeInfo>().transform.Find("title").GetComponent<TMPro.TMP_Text>().text);
            foreach (Lore.UI.LoreNode node in Object.FindObjectsOfType<Lore.UI.LoreNode>(true))
                Start.Commands.Execute("call LoreMap UnlockNode " + node.Id);
            Assert.True(lore.IsUnlocked("lore_node_intro"));
            Assert.True(lore.IsAllUnlocked);
            Assert.True(profile.IsCharacterUnlocked(Characters.CharacterType.Ghost));

            Start.Commands.Quit();
            Engine.Reset();
            container = BootToMainMenu();
            lore = container.Resolve<Lore.ILoreService>();
            Assert.Equal(Lore.LoreNodeState.Unlocked, lore.GetNodeState("diary").Value);
            Assert.True(lore.IsUnlocked("tape"));
            Assert.True(container.Resolve<IGameProfilesService>().Current.IsCharacterUnlocked(Characters.CharacterType.Ghost));
        }

        // New game loads the first level of LevelsConfig with the chosen difficulty and play starts.
        [Fact]
        public void NewGame_StartsPlayInTheFirstLevelWithTheChosenDifficulty()
        {
            DiContainer container = NewGameToPlay("Hardcore");

            Assert.Equal(container.Resolve<ILevelsConfig>().FirstLevel, SceneManager.GetActiveScene().name);
            IGameProfile profile = container.Resolve<IGameProfilesService>().Current;
            Assert.Equal(Difficulties.DifficultyType.Hardcore, profile.CurrentDifficulty);
            Assert.DoesNotContain(Logged, l => l.StartsWith("Error") || l.StartsWith("Exception"));
        }

        // In play, a hit takes the player's health down and is reported; health never goes below what the hit
        // leaves. Armor absorbs no more of a hit than it holds.
        [Fact]
        public void PlayerHealth_TakesHits()
        {
            NewGameToPlay("Normal");
            var health = Object.FindObjectOfType<PPRHD_Player_Health>();
            var hits = new List<float>();
            health.OnDamaged.AddListener(d => hits.Add(d.DamageAmount));
            Assert.Equal(health.HealthAmountMax, health.HealthAmount);

            health.Damage(new PPRHD_Damage(30f) { IgnoreInvFrames = true });

            Assert.Equal(health.HealthAmountMax - 30f, health.HealthAmount);
            Assert.Equal(new[] { 30f }, hits);
            Assert.False(health.IsDead);
            // An ordinary hit freezes time before its short slow motion.
            Assert.Equal(0f, Time.timeScale);

            var armor = health.GetComponent<Gameplay.Armor>();
            armor.SetAmount(5f);
            health.Damage(new PPRHD_Damage(20f) { IgnoreInvFrames = true });
            Assert.Equal((health.HealthAmountMax - 45f, 0f), (health.HealthAmount, armor.Amount.Value));

            // A damage-over-time tick that reaches the last of the health kills.
            health.Damage(new PPRHD_Damage(health.HealthAmount - 0.8f) { IgnoreInvFrames = true });
            var acid = ScriptableObject.CreateInstance<StatusEffectPreset>();
            (acid.statusEffectTag, acid.EffectMechanic, acid.ApplyEffectOnPeriod) = ("Acid", MELDEVO_StatusEffect.StatusEffectMechanic.DamageOverTime, true);
            health.GetComponent<MELDEVO_StatusEffectManager>().AddStatusEffect(acid);
            Engine.RunFor(2f);
            Assert.True(health.IsDead);
        }

        // Kills fill the combo meter and raise its rank by the thresholds; points decay by the rank's rate, a hit
        // takes the rank's penalty, and points never fall below the rank's floor while the rank is held (the player is in
        // the air here: the stand-in world has no ground).
        [Fact]
        public void ComboMeter_RanksUpAndDecaysToTheRankFloor()
        {
            NewGameToPlay("Normal");
            var combo = Object.FindObjectOfType<PPRHD_ComboMeter>();
            Assert.False(PPRHD_player_locomotion_rb.Instance.IsCustomGrounded);

            PPRHD_Game.Instance.UpdateComboMeter(PPRHD_Combos.Kill);
            float points = combo.CurrentAmountOfPoints;
            Assert.True(points > 0f);
            Assert.Equal((0, true, Mathf.CeilToInt(points)), (combo.CurrentRank, combo.IsComboActive, combo.ComboSessionScore.Value));

            Engine.RunFor(2f);
            Assert.Equal(points - 30f, combo.CurrentAmountOfPoints, 1);
            // Being hit takes the rank's fixed penalty (50 at the lowest rank).
            PPRHD_Game.Instance.UpdateComboMeter(PPRHD_Combos.GotHit);
            Assert.Equal(points - 80f, combo.CurrentAmountOfPoints, 1);

            for (int i = 0; i < 20; i++)
                PPRHD_Game.Instance.UpdateComboMeter(PPRHD_Combos.Kill);
            int rank = combo.CurrentRank;
            Vector2 range = combo.GetMinMaxPointsBasedOnRank(rank);
            Assert.True(rank >= 1, $"rank {rank} at {combo.CurrentAmountOfPoints} points");
            Assert.InRange(combo.CurrentAmountOfPoints, range.x + 0.001f, range.y);

            Engine.RunFor(30f);
            Assert.Equal(rank, combo.CurrentRank);
            Assert.Equal(range.x, combo.CurrentAmountOfPoints);
            Assert.True(combo.IsComboActive);
        }
    
        // A second into play the level-start save is written (profile entry, save1.json, screenshot); on
        // the next start, on a profile whose character holds ammo, Continue loads the newest save into its level.
        [Fact]
        public void Continue_LoadsTheLevelStartSaveAfterARestart()
        {
            DiContainer container = NewGameToPlay("Normal");
            string level = SceneManager.GetActiveScene().name;
            Start.Commands.Execute("call Game SpawnPickup pistol_ammo 0,0,3");
            Start.Commands.Execute("enter pistol_ammo(Clone)");
            Engine.RunFor(2f);
            SavedGame save = container.Resolve<IGameProfilesService>().Current.GetLastSave();
            Assert.Equal((SaveType.LevelStart, "start", level), (save.SaveType, save.SaveTag, save.CurrentLevel));
            Start.Commands.Quit();
            Assert.True(File.Exists(Path.Combine(DataFolder, "Saves", "save1.json")));
            Assert.True(File.Exists(Path.Combine(DataFolder, "Saves", save.ScreenshotName + ".png")));

            Engine.Reset();
            container = BootToMainMenu();
            Assert.Equal(save.Id, container.Resolve<IGameProfilesService>().Current.GetLastSave(SaveType.LevelStart).Id);
            Start.Commands.Execute("call PPRHD_MainMenu OnContinuePressed");
            Assert.True(Start.Commands.RunUntil(() => Start.Commands.CurrentState() == "ReadyToPlayState", 60f));
            Assert.Equal(level, SceneManager.GetActiveScene().name);
            Assert.Equal(10, PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.ammo_pistol));
            Assert.DoesNotContain(Logged, l => l.StartsWith("Error") || l.StartsWith("Exception"));
        }
    
        // Resetting the progress backs the profile file up, wipes the saves with their screenshots, and the wiped
        // profile is what the next start loads.
        [Fact]
        public void ResetProgress_BacksUpAndWipesTheSaves()
        {
            DiContainer container = NewGameToPlay("Normal");
            Engine.RunFor(2f);
            IGameProfile profile = container.Resolve<IGameProfilesService>().Current;
            SavedGame save = profile.GetLastSave();
            Engine.Step(2);
            WaitForWrites();

            profile.ResetProgress();
            Assert.Null(profile.GetLastSave());
            Start.Commands.Quit();

            string saves = Path.Combine(DataFolder, "Saves");
            string backup = Assert.Single(Directory.GetFiles(saves, "save1_backup_*.json"));
            Assert.Contains("\"id\":" + save.Id, File.ReadAllText(backup));
            Assert.DoesNotContain("\"id\":" + save.Id, File.ReadAllText(Path.Combine(saves, "save1.json")));
            Assert.False(File.Exists(Path.Combine(saves, save.ScreenshotName + ".png")));

            Engine.Reset();
            IGameProfilesService profiles = BootToMainMenu().Resolve<IGameProfilesService>();
            Assert.Single(profiles.GameProfiles);
            Assert.Empty(profiles.Current.SavedGameProgresses);
            Assert.Equal(profile.Guid, profiles.Current.Guid);
        }
    
        // Survival is locked (a dialog says so) until a level is finished; then the survival start popup opens, and
        // its random-map toggle sets the profile's choice.
        [Fact]
        public void SurvivalEntry_LockedUntilALevelIsFinished()
        {
            DiContainer container = BootToMainMenu();
            IGameProfile profile = container.Resolve<IGameProfilesService>().Current;
            Start.Commands.Execute("click survivalModeBtn");
            Assert.Equal(new[] { "PPRHD_MainMenu", "DialogPopup" }, Start.Commands.OpenWindows());
            Assert.Equal("You need to finish at least 1 level to open survival mode", Start.Wire.Find("message").GetComponent<TMPro.TMP_Text>().text);
            Start.Commands.Execute("click OK");
            Start.Commands.Execute("wait 1");
            Assert.DoesNotContain("DialogPopup", Start.Commands.OpenWindows());

            profile.SetLevelStatsOnVictory(new LevelStats(container.Resolve<ILevelsConfig>().FirstLevel));
            Start.Commands.Execute("click survivalModeBtn");
            Start.Commands.Execute("wait 1");
            Assert.Contains("SurvivalModeStartPopup", Start.Commands.OpenWindows());
            Assert.DoesNotContain("DialogPopup", Start.Commands.OpenWindows());
            bool randomMap = profile.SurvivalRandomMap;
            Start.Commands.Execute("click randomMapToggle");
            Assert.Equal(!randomMap, profile.SurvivalRandomMap);
        }
    
        // A survival run from the main menu (start popup, difficulty) plays in the survival scene: the fight clock
        // runs; the player's death finishes the run, whose result goes to the profile's records.
        [Fact]
        public void SurvivalRun_CountsTimeAndRecordsTheResultOnDeath()
        {
            DiContainer container = BootToMainMenu();
            IGameProfile profile = container.Resolve<IGameProfilesService>().Current;
            profile.SetLevelStatsOnVictory(new LevelStats(container.Resolve<ILevelsConfig>().FirstLevel));
            foreach (string line in new[] { "click survivalModeBtn", "wait 1", "click startRunButton", "wait 1", "click selectButton" })
                Start.Commands.Execute(line);
            Assert.True(Start.Commands.RunUntil(() => Start.Commands.CurrentState() == "ReadyToPlayState", 60f));
            Assert.Equal("endless_survival_nexus", SceneManager.GetActiveScene().name);
            Start.Commands.Execute("wait 1");
            Start.Commands.Execute("hold Return");
            Assert.True(Start.Commands.RunUntil(() => Start.Commands.CurrentState() == "PlayState", 10f));
            Start.Commands.Execute("release Return");

            ISurvivalMode mode = SurvivalMode.Instance;
            Assert.True(mode.IsEnabled);
            Engine.RunFor(10f);
            Assert.Equal(SurvivalModeState.Fight, mode.State.Value);
            Assert.Equal(1, mode.CurrentWave.Value);
            float time = mode.Stats.Time.Value;
            Engine.RunFor(10f);
            Assert.InRange(mode.Stats.Time.Value, time + 9.95f, time + 10.05f);

            mode.OnPlayerDie();
            Assert.Equal(SurvivalModeState.Result, mode.State.Value);
            Assert.Same(mode.Result, profile.GetLastSurvivalResult(mode.Type));
            Assert.Equal(mode.Stats.Time.Value, mode.Result.Stats.Time.Value);
        }
    
        // A skill upgrade is refused when its cost can't be paid; granted (as rewards do) it raises the stat's level up
        // to its maximum, reports a newly unlocked stat once, and stays with the profile.
        [Fact]
        public void SkillUpgrade_RaisesTheStatUpToItsMaximum()
        {
            DiContainer container = BootToMainMenu();
            IGameProfile profile = container.Resolve<IGameProfilesService>().Current;
            Characters.Character character = profile.SurvivalUpgrades.Character;
            var shotgun = Characters.Stats.StatType.Survival_Shotgun_Unlock;
            var unlocked = new List<Characters.Stats.StatType>();
            character.OnStatUnlocked.Subscribe(unlocked.Add);
            Assert.Equal(0, character.UpgradeResource.AmountInt);
            Assert.True(character.GetUpgradeCost(shotgun) > 0);

            Assert.False(character.TryUpgrade(shotgun, false));
            Assert.Equal(0, character.GetStat(shotgun).Level.Value);

            int upgrades = 0;
            while (upgrades < 50 && character.TryUpgrade(shotgun, true))
                upgrades++;
            Characters.CharacterStat stat = character.GetStat(shotgun);
            Assert.InRange(upgrades, 1, 49);
            Assert.Equal(upgrades, stat.Level.Value);
            Assert.False(stat.CanBeUpgraded);
            Assert.Equal(new[] { shotgun }, unlocked);

            profile.Save();
            Start.Commands.Quit();
            Engine.Reset();
            character = BootToMainMenu().Resolve<IGameProfilesService>().Current.SurvivalUpgrades.Character;
            Assert.Equal(upgrades, character.GetStat(shotgun).Level.Value);
        }
    
        // Level select, by the popup's next and play buttons: a level the profile hasn't reached is refused (the
        // notification, no popup); a level made available goes on to the difficulty and character choice.
        [Fact]
        public void LevelSelect_RefusesLockedLevels()
        {
            DiContainer container = BootToMainMenu();
            IGameProfile profile = container.Resolve<IGameProfilesService>().Current;
            Start.Commands.Execute("call PPRHD_MainMenu OnLevelSelectPressed");
            Start.Commands.Execute("wait 1");
            Assert.Equal(new[] { "PPRHD_MainMenu", "LevelsPopup" }, Start.Commands.OpenWindows());
            Start.Commands.Execute("click nextButton");
            Start.Commands.Execute("click PlayButton");
            Start.Commands.Execute("wait 1");
            Assert.Equal(new[] { "PPRHD_MainMenu", "LevelsPopup" }, Start.Commands.OpenWindows());
            Assert.Contains("Log: Level locked. Play blocked.", Logged);

            // The menu reads the available levels when it is built, as after coming back from a level.
            profile.SetLevelAsAvailable("level_2");
            profile.Save();
            Start.Commands.Quit();
            Engine.Reset();
            BootToMainMenu();
            Start.Commands.Execute("call PPRHD_MainMenu OnLevelSelectPressed");
            Start.Commands.Execute("wait 1");
            Start.Commands.Execute("click nextButton");
            Start.Commands.Execute("click PlayButton");
            Start.Commands.Execute("wait 1");
            Assert.Contains("CharacterSelectionPopup", Start.Commands.OpenWindows());
            Assert.Single(Logged, l => l == "Log: Level locked. Play blocked.");
        }
    
        // Option setters clamp their values and rewrite the GAME_OPTIONS preference at once, which the next start
        // reads back; a reset puts the defaults back. In a level the options key opens the options window (no reset of
        // the progress there), whose volume sliders are percentages.
        [Fact]
        public void Options_AreClampedSavedAndReset()
        {
            var options = PlayLevel("level_1").Resolve<Options.IGameOptions>();
            Start.Commands.Execute("press O");
            Start.Commands.Execute("wait 1");
            Assert.Contains("OptionsPopup", Start.Commands.OpenWindows());
            Assert.False(Start.Wire.Find("resetProgressButton").activeInHierarchy);
            Start.Commands.Execute("call masterVolume set_value 40");
            Assert.Equal(40, options.MasterVolume);
            Assert.Contains("\"_masterVolume\":40", PlayerPrefs.GetString("GAME_OPTIONS"));
            options.SetFOV(500);
            options.SetMouseSensitivity(-3f);
            Assert.Equal(Options.GameOptions.FOV_MAX, options.Fov.Value);
            Assert.Equal(Options.GameOptions.MOUSE_SENSITIVITY_MIN, options.MouseSensitivity);
            Assert.Contains("\"_mouseSensitivity\":0.001", PlayerPrefs.GetString("GAME_OPTIONS"));

            Start.Commands.Quit();
            Engine.Reset();
            options = BootToMainMenu().Resolve<Options.IGameOptions>();
            Assert.Equal(Options.GameOptions.FOV_MAX, options.Fov.Value);
            Assert.Equal(Options.GameOptions.MOUSE_SENSITIVITY_MIN, options.MouseSensitivity);

            options.ResetMouseControlsOptions();
            Assert.Equal(new Options.GameOptions(null, null).MouseSensitivity, options.MouseSensitivity);
            Assert.Equal(Options.GameOptions.FOV_MAX, options.Fov.Value);
        }
    }
}
