// More jobs from the running game: quick load and restart, the waves survival, movement, abilities, cinematics and a
// TalriRia node in a level script.
using System.Collections.Generic;
using System.Linq;
using Features;
using GarleRix.Scripting;
using Progress;
using Survival;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

namespace Tests
{
    public class MoreJobsTests : GameTest
    {
        // A quick save in a level, then a hit and a move; quick load brings the saved health and position back.
        // Restart goes back to the level-start save (full health).
        [Fact]
        public void QuickLoad_BringsTheQuickSaveBack_RestartTheLevelStart()
        {
            DiContainer container = NewGameToPlay();
            Engine.RunFor(2f);
            Assert.True(container.Resolve<IFeaturesAvailabilityService>().IsAvailable(FeatureType.QuickSaves));
            var health = Object.FindObjectOfType<PPRHD_Player_Health>();
            health.Damage(new PPRHD_Damage(30f) { IgnoreInvFrames = true });
            float saved = health.HealthAmount;
            Start.Commands.Execute("call Player set_position 3,0,7");
            Start.Commands.Execute("call GameGlobal QuickSave");
            WaitForWrites();
            health.Damage(new PPRHD_Damage(20f) { IgnoreInvFrames = true });
            Assert.Equal(saved - 20f, health.HealthAmount);
            Start.Commands.Execute("call Player set_position 40,0,-12");

            Start.Commands.Execute("call GameGlobal QuickLoad");
            PlayAfterLoading();
            health = Object.FindObjectOfType<PPRHD_Player_Health>();
            Assert.Equal(saved, health.HealthAmount);
            // The player's spawn has run (a frame into play).
            Start.Commands.Execute("wait 1");
            Assert.Equal(new Vector3(3, 0, 7), PPRHD_player_locomotion_rb.Instance.transform.position);

            Start.Commands.Execute("call GameGlobal RestartLevel");
            PlayAfterLoading();
            health = Object.FindObjectOfType<PPRHD_Player_Health>();
            Assert.Equal(health.HealthAmountMax, health.HealthAmount);
        }

        // After a finished level, survival Waves from the start popup plays in a survival scene: Prepare, then the
        // break or the fight of generated waves; a first wave of three at most, few enough to be marked as it spawns, is
        // marked without an error (the markers read enemies whose Start has run); the finish-wave cheat moves to the next wave.
        [Fact]
        public void WavesSurvival_PreparesThenFights_FinishWaveAdvances()
        {
            DiContainer container = BootToMainMenu();
            IGameProfile profile = container.Resolve<IGameProfilesService>().Current;
            profile.SetLevelStatsOnVictory(new LevelStats(container.Resolve<ILevelsConfig>().FirstLevel));
            container.Resolve<SurvivalModeConfig>().Waves.RandomConfig.Enemies[0].Max = 3;
            foreach (string line in new[] { "call PPRHD_MainMenu OnSurvivalModePressed", "wait 1", "call SurvivalModeStartPopup SelectMode Waves", "call SurvivalModeStartPopup OnPressedStart", "wait 1", "click selectButton" })
                Start.Commands.Execute(line);
            PlayAfterLoading();

            ISurvivalMode mode = SurvivalMode.Instance;
            var states = new List<SurvivalModeState>();
            mode.State.Subscribe(states.Add);
            Assert.Equal(SurvivalModeType.Waves, mode.Type);
            Assert.True(Start.Commands.RunUntil(() => mode.State.Value == SurvivalModeState.Fight, 60f));
            Assert.True(mode.IsEnabled);
            Assert.InRange(states.IndexOf(SurvivalModeState.Prepare), 0, states.IndexOf(SurvivalModeState.Fight) - 1);
            // The waves are generated: the random-wave count of them, the first the generator's wave 1 for the run's seed.
            SurvivalWavesConfig waves = mode.Config.Waves;
            Assert.Equal(waves.RandomWaveCount, mode.TotalWaves);
            var seed = (int)typeof(SurvivalMode).GetField("_randomWavesSeed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(mode);
            List<SurvivalSquadEntry> first = SurvivalWaveGenerator.Generate(waves.RandomConfig, 1, SurvivalWaveGenerator.RampLength(waves.RandomConfig, waves, waves.WaveCount),
                container.Resolve<PPRHD_GameData>(), new System.Random(seed), false);
            Assert.Equal(first.Sum(e => e.Amount), mode.WaveEnemiesLeft);
            Start.Commands.Execute("wait 1");
            Assert.DoesNotContain(Logged, l => l.StartsWith("Exception"));
            int wave = mode.CurrentWave.Value;
            ((SurvivalMode)mode).CheatFinishWave();
            Assert.True(Start.Commands.RunUntil(() => mode.CurrentWave.Value == wave + 1, 60f));
            Assert.Equal(SurvivalModeState.Fight, mode.State.Value);
        }

        // Holding forward gives the player a forward velocity; after AllowDoubleJump a jump in the air goes up (no
        // physics solver here, so only the velocity is set). Mouse look turns by the mouse's deltas, which are not clamped.
        // A ladder and a jump pad take the player as it enters them.
        [Fact]
        public void Movement_ForwardAndDoubleJump_SetTheVelocity()
        {
            NewGameToPlay();
            Start.Commands.Execute("wait 1");
            var player = PPRHD_player_locomotion_rb.Instance;
            var jumps = new List<bool>();
            player.Jumped += jumps.Add;
            Start.Commands.Execute("axis MovementVertical 1");
            Start.Commands.Execute("wait 10f");
            Assert.True(Vector3.Dot(player.rb.linearVelocity, player.transform.forward) > 0.1f);
            Start.Commands.Execute("axis MovementVertical 0");

            player.rb.linearVelocity = Vector3.zero;
            player.AllowDoubleJump();
            Start.Commands.Execute("press Space");
            Assert.Equal(new[] { true }, jumps);
            Assert.True(player.rb.linearVelocity.y > 0f);

            var camera = Object.FindObjectOfType<PPRHD_player_camera>();
            Vector3 forward = camera.transform.forward;
            Start.Commands.Execute("axis CameraHorizontal 20");
            Start.Commands.Execute("wait 10f");
            Start.Commands.Execute("axis CameraHorizontal 0");
            Assert.True(Vector3.Angle(forward, camera.transform.forward) > 20f);

            // Entering the ladder (the player is on the layer it tests) puts the player on it; the jump pad throws up.
            Start.Commands.Execute("enter Ladder");
            Assert.True(player.IsOnLadder);
            player.rb.linearVelocity = Vector3.zero;
            Start.Commands.Execute("enter JumpField");
            Assert.True(player.rb.linearVelocity.y > 1f);
        }

        // In a new game V kicks, F switches the flashlight on and off again; with blood, H heals the player after a hit
        // while the flashlight is on.
        [Fact]
        public void Abilities_KickFlashlightAndHealWithTheLightOn()
        {
            NewGameToPlay();
            Start.Commands.Execute("wait 1");
            var abilities = Object.FindObjectOfType<PPRHD_player_ability_manager>();
            abilities.Unlock(AbilityType.Heal);
            Start.Commands.Execute("press V");
            Assert.True(abilities.Get(AbilityType.LegKick).IsAbilityRunning);
            Start.Commands.Execute("wait 2");
            PPRHD_ability_base flashlight = abilities.Get(AbilityType.Flashlight);
            Start.Commands.Execute("press F");
            Assert.True(flashlight.IsAbilityRunning);
            Start.Commands.Execute("press F");
            Assert.False(flashlight.IsAbilityRunning);
            Start.Commands.Execute("press F");

            var health = Object.FindObjectOfType<PPRHD_Player_Health>();
            health.Damage(new PPRHD_Damage(50f) { IgnoreInvFrames = true });
            float hurt = health.HealthAmount;
            PPRHD_player_inventory.Instance.AddResourceAmount(PPRHD_ResourceType.blood, 100f);
            Start.Commands.Execute("press H");
            Start.Commands.Execute("wait 1");
            Assert.True(health.HealthAmount > hurt);
            Assert.True(flashlight.IsAbilityRunning);
        }

        // The trigger zone's cinematic switches play to CinematicState; holding the continue key skips it back to play.
        [Fact]
        public void Cinematic_PlaysUntilSkipped()
        {
            NewGameToPlay();
            Start.Commands.Execute("wait 1");
            Start.Commands.Execute("enter CinematicTrigger");
            Start.Commands.Execute("wait 2f");
            Assert.Equal("CinematicState", Start.Commands.CurrentState());
            Start.Commands.Execute("hold Return");
            Assert.True(Start.Commands.RunUntil(() => Start.Commands.CurrentState() == "PlayState", 10f));
            Start.Commands.Execute("release Return");
        }

        // A trigger zone's intro cinematic plays with its subtitles, cue by cue; once its clip has played to its end it
        // closes by itself, play resumes and the cinematic's lore node is unlocked.
        [Fact]
        public void Cinematic_EndsByItselfAtTheClipsEnd()
        {
            DiContainer container = NewGameToPlay();
            Start.Commands.Execute("wait 1");
            Start.Commands.Execute("enter CinematicTrigger");
            Start.Commands.Execute("wait 1");
            Assert.Equal("CinematicState", Start.Commands.CurrentState());
            var text = Object.FindObjectOfType<Video.Subtitles>().transform.Find("Text").GetComponent<TMPro.TMP_Text>();
            Assert.Equal("The page was empty until the pencil moved.", text.text);
            Start.Commands.Execute("until Every line it drew came to life. 3");
            Assert.Equal("Every line it drew came to life.", text.text);
            Assert.True(Start.Commands.RunUntil(() => Start.Commands.CurrentState() == "PlayState", Start.Scenes.ClipLength));
            Assert.True(container.Resolve<Lore.ILoreService>().IsUnlocked("lore_node_cinematic_PPRHD_Cinem_Intro"));
        }

        // The last level's victory opens the credits with their video; closed early, the video stops (no
        // credits_watched, no error); once it has played to its end, the profile holds credits_watched.
        [Fact]
        public void FinalVictory_CreditsEndByThemselves()
        {
            IGameProfile profile = BootToMainMenu().Resolve<IGameProfilesService>().Current;
            Start.Commands.Execute("wait 2");
            Start.Commands.Execute("call GameGlobal LoadLevel level_3");
            PlayAfterLoading();
            foreach (string line in new[] { "call Game Victory", "wait 1", "click closeButton", "wait " + (Start.Scenes.ClipLength + 1) })
                Start.Commands.Execute(line);
            Assert.False(profile.Flags.Has(CreditsPopup.CREDITS_WATCHED_FLAG));
            Assert.DoesNotContain(Logged, l => l.StartsWith("Error"));

            Start.Commands.Execute("call Game Victory");
            Start.Commands.Execute("wait 1");
            Assert.Contains("CreditsPopup", Start.Commands.OpenWindows());
            Assert.True(Start.Commands.RunUntil(() => profile.Flags.Has(CreditsPopup.CREDITS_WATCHED_FLAG), Start.Scenes.ClipLength));
        }

        // The TalriRia story message node in a GarleRix graph fires Done after its seconds of game time; a state
        // captured with the timer pending and restored into a new script keeps the timer.
        [Fact]
        public void StoryMessageNode_FiresDoneAfterItsSeconds_TimerKeptThroughASave()
        {
            Engine.RunRuntimeInitializers(typeof(SLevelScript).Assembly);
            var monitor = new GameObject("Monitor").AddComponent<PPRHD_Monitor_Switcher>();
            var image = new GameObject("Image");
            image.transform.SetParent(monitor.transform);
            SetField(monitor, "_image", image);
            image.SetActive(false);

            var played = new GameObject("LevelScript").AddComponent<SLevelScript>();
            SGraph graph = played.Graph;
            SStartNode start = graph.Add(new SStartNode());
            var message = graph.Add(new TalriRia.MELDEVO_SStoryMessageNode());
            SCallNode on = graph.Add(new SCallNode("PPRHD_Monitor_Switcher.TurnImageOn", monitor.gameObject));
            graph.Connect(start, "Start", message, "In");
            graph.Connect(message, "Done", on, "In");
            graph.Set(message, "Seconds", SValue.Float(2f));
            Engine.RunFor(1f);
            Assert.False(image.activeSelf);

            SLevelScriptState state = played.Capture();
            Object.Destroy(played.gameObject);
            Engine.Step();
            var reloaded = new GameObject("LevelScript").AddComponent<SLevelScript>();
            SetField(reloaded, "_graph", graph);
            Assert.True(reloaded.BeginRestore(state));
            reloaded.FinishRestore();
            Engine.RunFor(0.5f);
            Assert.False(image.activeSelf);
            Engine.RunFor(1f);
            Assert.True(image.activeSelf);
        }
    }
}
