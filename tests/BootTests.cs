// Jobs 1, 13, 14, 17, 36 from the running game: the start boots to the main menu, then the project's own services act.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Progress;
using Survival;
using StateMachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

namespace Tests
{
    public class BootTests : GameTest
    {
        // Job 1: Preloader -> loading -> shader prewarm -> loading -> Main_Menu with the main menu open, without errors.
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

        // Jobs 13, 14 and 36: at start-up the profile service makes the default profile; survival results update the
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
            Engine.Step(2);
            Assert.True(File.Exists(Path.Combine(DataFolder, "Saves", "save1.json")));

            Engine.Reset();
            IGameProfile loaded = BootToMainMenu().Resolve<IGameProfilesService>().Current;
            Assert.Equal(guid, loaded.Guid);
            Assert.Equal(125000f, loaded.BestSurvivalModeResult.Stats.FinalScore, 3);
            Assert.Equal(100000, loaded.SurvivalBestStats.Score);
            Assert.Equal(7, loaded.GetBestSurvivalResult(SurvivalModeType.Waves).Stats.Waves.Value);
        }
    }
}
