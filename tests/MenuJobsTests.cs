// Jobs of the menus, controls, characters, Steam, story, map and the developer tools, driven from the main menu.
using System.Linq;
using Controls;
using Progress;
using UnityEngine;
using Xunit;
using Zenject;

namespace Tests
{
    public class MenuJobsTests : GameTest
    {
        // The statistics (whose button shows once a game is started) and credits popups open from the menu; after
        // the game is finished the main menu opens the thanks-for-playing popup once, remembering in the profile that it
        // was shown.
        [Fact]
        public void InfoPopups_OpenFromTheMenu_ThanksOnceAfterTheFinish()
        {
            IGameProfile profile = BootToMainMenu().Resolve<IGameProfilesService>().Current;
            Start.Commands.Execute("call PPRHD_MainMenu OnStatisticsPressed");
            Start.Commands.Execute("wait 1");
            Assert.Contains("StatisticsPopup", Start.Commands.OpenWindows());
            Start.Commands.Execute("click creditsBtn");
            Start.Commands.Execute("wait 1");
            Assert.Contains("CreditsPopup", Start.Commands.OpenWindows());
            Assert.DoesNotContain("ThanksForPlayingPopup", Start.Commands.OpenWindows());
            // A window still tells of its close after another open window was destroyed.
            var statistics = Object.FindObjectOfType<UI.MainMenu.StatisticsPopup>();
            bool closed = false;
            statistics.SetOnClosed(() => closed = true);
            Object.Destroy(Object.FindObjectOfType<CreditsPopup>().gameObject);
            Engine.Step();
            statistics.Close();
            Engine.RunFor(1f);
            Assert.True(closed);

            profile.Flags.SetJustFinished(true);
            profile.Save();
            Start.Commands.Quit();
            Engine.Reset();
            profile = BootToMainMenu().Resolve<IGameProfilesService>().Current;
            Assert.Contains("ThanksForPlayingPopup", Start.Commands.OpenWindows());
            Assert.True(profile.Flags.Has("thank_you_popup_shown"));

            Start.Commands.Quit();
            Engine.Reset();
            BootToMainMenu();
            Assert.DoesNotContain("ThanksForPlayingPopup", Start.Commands.OpenWindows());
        }

        // Remapping Jump to K changes the keyboard map and is saved with the user data, which the next start loads:
        // in play the glyph shows K; resetting the key puts Space back.
        [Fact]
        public void Remap_ChangesTheKeyUntilReset_AndSurvivesARestart()
        {
            var mapper = BootToMainMenu().Resolve<IGameInputMapper>();
            Assert.Equal("Space", mapper.GetMapFor(GameKey.Jump, GameInputSource.KeyboardAndMouse).ElementStr);
            bool done = false;
            mapper.Remap(GameKey.Jump, GameInputSource.KeyboardAndMouse, () => done = true);
            Start.Commands.Execute("press K");
            Start.Commands.Execute("wait 2f");
            Assert.True(done);
            Assert.Equal("K", mapper.GetMapFor(GameKey.Jump, GameInputSource.KeyboardAndMouse).ElementStr);
            Assert.False(mapper.IsKeyDefault(GameKey.Jump, GameInputSource.KeyboardAndMouse));

            Start.Commands.Quit();
            Engine.Reset();
            DiContainer container = NewGameToPlay();
            mapper = container.Resolve<IGameInputMapper>();
            var glyphs = container.Resolve<Controls.UI.IGlyphProvider>();
            Assert.Equal("K", glyphs.GetGlyphTag(GameKey.Jump));
            mapper.ResetKey(GameKey.Jump, GameInputSource.KeyboardAndMouse);
            Assert.Equal("Space", glyphs.GetGlyphTag(GameKey.Jump));
            Assert.True(mapper.IsKeyDefault(GameKey.Jump, GameInputSource.KeyboardAndMouse));
        }

        // A locked character can't be started; unlocked through the profile it is saved, and after a restart the
        // selection popup names it and starts the new game with it.
        [Fact]
        public void UnlockedCharacter_IsSavedAndSelectable()
        {
            IGameProfile profile = BootToMainMenu().Resolve<IGameProfilesService>().Current;
            Characters.UI.CharacterGridView cell = OpenCharacterSelection().First(c => !c.Character.IsUnlocked);
            Characters.CharacterType type = cell.Character.Type;
            cell.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.NotEqual("Start", GameObject.Find("startButtonText").GetComponent<TMPro.TextMeshProUGUI>().text);

            profile.UnlockCharacter(type);
            Start.Commands.Quit();
            Engine.Reset();
            BootToMainMenu();
            cell = OpenCharacterSelection().Single(c => c.Character.Type == type);
            Assert.NotEqual("???", cell.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            cell.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal("Start", GameObject.Find("startButtonText").GetComponent<TMPro.TextMeshProUGUI>().text);
            Start.Commands.Execute("click startButton");
            Start.Commands.Execute("wait 1");
            Assert.Equal(type, Characters.Character.Current.Type);
        }

        // Without a Steam client the supporter pack's DLC is not owned (leg skins stay locked), the options hide their
        // Steam rows (friend scores, cloud saves), and nothing throws.
        [Fact]
        public void Steam_Absent_BootsWithoutDlcOrErrors()
        {
            DiContainer container = BootToMainMenu();
            Assert.False(container.Resolve<Features.IFeaturesAvailabilityService>().IsAvailable(Features.FeatureType.LegSkins));
            Start.Commands.Execute("click optionsBtn");
            Start.Commands.Execute("wait 1");
            Transform options = Object.FindObjectOfType<Options.UI.OptionsPopup>().transform;
            Assert.False(options.Find("showFriendScoresListRow").gameObject.activeSelf);
            Assert.False(options.Find("steamCloudRow").gameObject.activeSelf);
            Assert.DoesNotContain(Logged, l => l.StartsWith("Error") || l.StartsWith("Exception"));
        }

        // In play the map key opens the map; zoom keys change its zoom within its range; the key again closes it.
        [Fact]
        public void MapKey_OpensTheMap_ZoomKeysZoom()
        {
            NewGameToPlay();
            Start.Commands.Execute("wait 1");
            var map = Object.FindObjectOfType<MapManager>();
            Assert.False(map.IsMapOpened.Value);
            Start.Commands.Execute("press M");
            Start.Commands.Execute("wait 2f");
            Assert.True(map.IsMapOpened.Value);
            float zoom = map.ZoomLevel;
            Start.Commands.Execute("press ZoomOut");
            Assert.Equal(zoom - 1f, map.ZoomLevel);
            Start.Commands.Execute("press ZoomIn");
            Start.Commands.Execute("press ZoomIn");
            Assert.Equal(zoom, map.ZoomLevel);
            Start.Commands.Execute("press M");
            Start.Commands.Execute("wait 1");
            Assert.False(map.IsMapOpened.Value);
        }

        // F1 does nothing until the pause window switches debug mode on; then it opens the cheats window (the
        // IMGUI manager frees the cursor and stops the camera), whose buttons give all weapons and god mode (a hit
        // leaves the health as it was). The teleport window (F3) lists the level's points and moves the player to one.
        // The level selector's button (F7) loads its level.
        [Fact]
        public void DebugMode_F1OpensTheCheats_WhoseButtonsWork_F3Teleports_LevelSelectorLoads()
        {
            DiContainer container = NewGameToPlay();
            Start.Commands.Execute("wait 1");
            var input = container.Resolve<IInput>();
            Start.Commands.Execute("press F1");
            Assert.True(input.CameraEnabled);
            Assert.Empty(GUI.Drawn);

            Start.Commands.Execute("call PauseWindow SwitchDebug true");
            Start.Commands.Execute("press F1");
            Assert.False(input.CameraEnabled);
            Assert.False(PPRHD_player_weapon_manager.Instance.HasWeapon(PPRHD_weapon_type.RocketLauncher));
            Start.Commands.Execute("gui ALL WEAPONS");
            Assert.True(PPRHD_player_weapon_manager.Instance.HasWeapon(PPRHD_weapon_type.RocketLauncher));
            var health = Object.FindObjectOfType<PPRHD_Player_Health>();
            Start.Commands.Execute("gui GOD MODE");
            health.Damage(new PPRHD_Damage(30f) { IgnoreInvFrames = true });
            Assert.Equal(health.HealthAmountMax, health.HealthAmount);
            Start.Commands.Execute("press F1");
            Assert.True(input.CameraEnabled);

            Start.Commands.Execute("press F3");
            Start.Commands.Execute("gui AtExit");
            Assert.Equal(Start.Wire.Find("AtExit").transform.position, PPRHD_player_locomotion_rb.Instance.transform.position);

            Start.Commands.Execute("press F7");
            Start.Commands.Execute("gui level_2");
            Assert.True(Start.Commands.RunUntil(() => Start.Commands.CurrentState() == "ReadyToPlayState", 60f));
            Assert.Equal("level_2", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        // In a level the autosplit data reports play in level 1; a double Backspace opens the developer options
        // only in debug mode (autosplit: pause), and a Backspace closes them (autosplit: play).
        [Fact]
        public void DevOptions_OpenOnDoubleBackspaceInDebugMode_AutosplitReportsPlay()
        {
            NewGameToPlay();
            Start.Commands.Execute("wait 1");
            Assert.Equal(AutosplitData.State.Play, AutosplitData.state);
            Assert.Equal(1, AutosplitData.levelID);
            Start.Commands.Execute("press Backspace");
            Start.Commands.Execute("press Backspace");
            Assert.DoesNotContain("DevOptionsPopup", Start.Commands.OpenWindows());

            Start.Commands.Execute("call PauseWindow SwitchDebug true");
            Start.Commands.Execute("press Backspace");
            Start.Commands.Execute("press Backspace");
            Start.Commands.Execute("wait 2f");
            Assert.Contains("DevOptionsPopup", Start.Commands.OpenWindows());
            Assert.Equal(AutosplitData.State.Pause, AutosplitData.state);
            // A third press within half a second would count as another double press.
            Start.Commands.Execute("wait 1");
            Start.Commands.Execute("press Backspace");
            Start.Commands.Execute("wait 2f");
            Assert.DoesNotContain("DevOptionsPopup", Start.Commands.OpenWindows());
            Assert.Equal(AutosplitData.State.Play, AutosplitData.state);

            // A perf measurement with no saved field view ends at once, so another can start.
            var stand = new GameObject("PerfStand").AddComponent<PerfStand>();
            stand.RunMeasurement();
            Engine.Step();
            Assert.False(stand.IsMeasuring);
        }

        private static Characters.UI.CharacterGridView[] OpenCharacterSelection()
        {
            foreach (string line in new[] { "call PPRHD_MainMenu OnNewGamePressed", "wait 1", "click Normal", "click selectButton", "wait 1" })
                Start.Commands.Execute(line);
            Assert.Contains("CharacterSelectionPopup", Start.Commands.OpenWindows());
            return Object.FindObjectsOfType<Characters.UI.CharacterGridView>();
        }
    }
}
