// Survival runs from the survival popup: the random map, Classic's squads and the level-up popup.
using System.Linq;
using System.Reflection;
using Characters;
using Items;
using Progress;
using Survival;
using Survival.MapGen;
using Survival.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SurvivalTests : GameTest
    {
        // The random map: the procedural level builds its map from the start's piece library and makes the Tab map; a
        // restart builds the same map again from the run's seed.
        [Fact]
        public void RandomMap_BuildsWithTheTabMap_RestartBuildsTheSameForItsSeed()
        {
            ISurvivalMode mode = StartSurvival(SurvivalModeType.Classic, "call randomMapToggle set_isOn true");
            SurvivalMapBuilder builder = Object.FindObjectOfType<SurvivalMapBuilder>();
            Assert.True(builder.IsBuilt);
            Assert.Equal(builder.Seed, mode.MapSeed);
            Assert.NotNull(typeof(SurvivalMode).GetField("_tabMap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mode));
            string map = Pieces(builder);

            Start.Commands.Execute("call GameGlobal RestartLevel");
            mode = PlayToFight();
            builder = Object.FindObjectOfType<SurvivalMapBuilder>();
            Assert.Equal(mode.MapSeed, builder.Seed);
            Assert.Equal(map, Pieces(builder));
        }

        // Classic plays its squads: enemies come by themselves once the fight is on.
        [Fact]
        public void Classic_SquadsSpawnEnemiesByThemselves()
        {
            StartSurvival(SurvivalModeType.Classic);
            Assert.Empty(Object.FindObjectsOfType<PPRHD_AI_Health>());
            Assert.True(Start.Commands.RunUntil(() => Object.FindObjectsOfType<PPRHD_AI_Health>().Length > 0, 5f));
        }

        // A level gained in the fight opens the level-up popup with rewards (the mode in LevelUp, the game paused); a pick
        // before the select delay is ignored, a pick after it is applied, the popup closes and the fight goes on. The
        // heal reward heals a quarter of the max health.
        [Fact]
        public void LevelUp_OpensTheRewards_APickIsAppliedAndTheFightGoesOn()
        {
            ISurvivalMode mode = StartSurvival(SurvivalModeType.Classic);
            int level = Character.Current.Level.Value;
            PlayerProgressInfo info = mode.ProgressInfo;
            Start.Commands.Execute("call Player AddResourceAmount coins " + (info.NextLevelXp - info.CurrentXp));

            Assert.Equal(level + 1, Character.Current.Level.Value);
            Assert.Equal(SurvivalModeState.LevelUp, mode.State.Value);
            Assert.Equal("PauseState", Start.Commands.CurrentState());
            var popup = Object.FindObjectOfType<SurvivalModeLevelUpPopup>();
            Assert.True(popup.IsOpened);
            // A card by its title, of more words (Max health, Heal 25).
            RewardView card = popup.GetComponentsInChildren<RewardView>().First(c => c.GetComponentInChildren<TMPro.TMP_Text>().text.Contains(' '));
            string title = card.GetComponentInChildren<TMPro.TMP_Text>().text;
            Start.Commands.Execute("click " + title);
            Assert.True(popup.IsOpened);

            Start.Commands.Execute("wait 1");
            Start.Commands.Execute("click " + title);
            Assert.False(popup.IsOpened);
            Assert.Contains(card.Reward.ItemType, Character.Current.AppliedItems);
            Assert.True(Start.Commands.RunUntil(() => Start.Commands.CurrentState() == "PlayState" && mode.State.Value == SurvivalModeState.Fight, 5f));

            var health = PPRHD_player_locomotion_rb.Instance.Health;
            health.Damage(new PPRHD_Damage(health.HealthAmountMax * .6f) { IgnoreInvFrames = true });
            var heal = Zenject.ProjectContext.Instance.Container.Resolve<System.Collections.Generic.List<Configs.RewardConfig>>().First(r => r.ItemType == ItemType.Bonus_heal_25);
            float before = health.HealthAmount;
            RewardsService.Instance.ApplyReward(heal);
            Assert.Equal(before + health.HealthAmountMax * .25f, health.HealthAmount, 3);
        }

        // After a finished level, a survival run of that type from the popup (with the given extra command), to the fight.
        private ISurvivalMode StartSurvival(SurvivalModeType type, params string[] more)
        {
            Zenject.DiContainer container = BootToMainMenu();
            IGameProfile profile = container.Resolve<IGameProfilesService>().Current;
            profile.SetLevelStatsOnVictory(new LevelStats(container.Resolve<ILevelsConfig>().FirstLevel));
            foreach (string line in new[] { "call PPRHD_MainMenu OnSurvivalModePressed", "wait 1", "call SurvivalModeStartPopup SelectMode " + type }
                         .Concat(more).Concat(new[] { "call SurvivalModeStartPopup OnPressedStart", "wait 1", "click selectButton" }))
                Start.Commands.Execute(line);
            return PlayToFight();
        }

        private static ISurvivalMode PlayToFight()
        {
            PlayAfterLoading();
            ISurvivalMode mode = SurvivalMode.Instance;
            Assert.True(Start.Commands.RunUntil(() => mode.State.Value == SurvivalModeState.Fight, 60f));
            return mode;
        }

        private static string Pieces(SurvivalMapBuilder builder) =>
            string.Join(";", builder.MapRoot.GetComponentsInChildren<SurvivalPiece>().Select(p => $"{p.name}@{p.transform.position}/{p.transform.rotation.eulerAngles}"));
    }
}
