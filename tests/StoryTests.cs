// The levels' story content as the start builds it: level_1's letter, level script and flow graph, the last level's
// boss; each played from the start with its commands.
using System.Reflection;
using Progress;
using TMPro;
using UnityEngine;
using Xunit;
using Zenject;

namespace Tests
{
    public class StoryTests : GameTest
    {
        // The text of the level's story messenger.
        private static string StoryMessage() => Start.Wire.Find("MessengerStory").GetComponent<TMP_Text>().text;

        // Using level_1's letter (E, at it) opens the reading window (ReadingState) with the letter's text; Return closes
        // it. The letter's lore node, the level's one, is found: the lore map counts it.
        [Fact]
        public void Letter_OpensTheReadingWindowWithItsText()
        {
            PlayLevel("level_1");
            Start.Commands.Execute("enter Letter");
            Start.Commands.Execute("press E");
            Assert.Equal("ReadingState", Start.Commands.CurrentState());
            Assert.Contains("PPRHD_UI_Reading", Start.Commands.OpenWindows());
            Assert.Equal("If you read this, the door still works. Press the button and give it a few seconds.", Object.FindObjectOfType<PPRHD_UI_Reading>().transform.Find("text").GetComponent<TMP_Text>().text);

            Start.Commands.Execute("press Return");
            Assert.Equal("PlayState", Start.Commands.CurrentState());
            Start.Commands.Execute("call LoreMap TryOpen");
            Assert.StartsWith("1/1 ", Start.Wire.Find("nodesCounter").GetComponent<TMP_Text>().text);
        }

        // level_1's script shows its message on start and then saves; the button starts a 3 s timer that opens the door.
        // Saved while the timer runs and loaded again, the script does not replay its start and the door opens when the
        // rest of the timer has run.
        [Fact]
        public void LevelScript_QuickLoadKeepsItsTimerAndDoesNotReplayItsStart()
        {
            DiContainer container = PlayLevel("level_1");
            Assert.Equal("Find the button that opens the door.", StoryMessage());
            Start.Commands.Execute("wait 5");
            WaitForWrites();
            Assert.Equal("level_1_script", container.Resolve<IGameProfilesService>().Current.GetLastSave().SaveTag);

            Start.Commands.Execute("call Button ButtonAction");
            Start.Commands.Execute("wait 1");
            Start.Commands.Execute("call GameGlobal QuickSave");
            WaitForWrites();
            Start.Commands.Execute("call GameGlobal QuickLoad");
            PlayAfterLoading();
            Assert.NotEqual("Find the button that opens the door.", StoryMessage());
            Start.Commands.Execute("wait 1");
            Assert.False(Start.Wire.Find("Door").GetComponent<PPRHD_Door>().IsOpened);
            Start.Commands.Execute("wait 2");
            Assert.True(Start.Wire.Find("Door").GetComponent<PPRHD_Door>().IsOpened);
        }

        // level_1's flow graph logs once the game is loaded and registers the level's trigger; the player entering it
        // shows the graph's story message.
        [Fact]
        public void FlowGraph_LogsOnLoad_TheTriggerShowsItsMessage()
        {
            PlayLevel("level_1");
            Assert.Contains("Log: [level_1 flow] game loaded", Logged);

            // The physics engine's trigger event with the player's collider.
            Component trigger = Start.Wire.Find("Trigger").GetComponent<MELDEVO_Trigger>();
            trigger.GetType().GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(trigger, new object[] { Start.Wire.Find("Player").GetComponent<Collider>() });
            Assert.Equal("Something moves behind the walls.", StoryMessage());
        }

        // The last level's script shows the boss on the HUD's boss bar; the bar follows the boss's health and goes when it
        // dies. The boss's stage follows its health after the hit (40-70 % stage 1, below 40 % stage 2).
        [Fact]
        public void Boss_TheBossBarFollowsItsHealth()
        {
            PlayLevel("level_3");
            BossHealth bar = PPRHD_UI.Instance.bossHealth;
            var stages = Start.Wire.Find("Boss").GetComponent<PPRHD_BossStages>();
            Assert.True(bar.gameObject.activeSelf);
            Assert.Equal((100f, 100f, 0), (bar.bar.value, bar.bar.maxValue, stages.CurrentBossStage));

            Start.Commands.Execute("call Boss Damage 40");
            Assert.Equal((60f, 1), (bar.bar.value, stages.CurrentBossStage));
            Start.Commands.Execute("call Boss Damage 35");
            Assert.Equal(2, stages.CurrentBossStage);
            Start.Commands.Execute("call Boss Damage 1000");
            Assert.False(bar.gameObject.activeSelf);
        }
    }
}
