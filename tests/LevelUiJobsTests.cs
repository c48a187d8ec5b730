// Jobs of a level's windows and map: the skill tree and the shop, the explored map over a quick load, the pause window's
// character change.
using System.Linq;
using Characters;
using Characters.Stats;
using Items;
using Shop.UI;
using UnityEngine;
using Xunit;
using Zenject;

namespace Tests
{
    public class LevelUiJobsTests : GameTest
    {
        // The skill tree's shop perk, bought with gold coins (its node tinted as it can be paid), puts the gold clip
        // among the shop's items; the clip bought raises the clip's price stat.
        [Fact]
        public void ShopPerk_PutsTheGoldClipInTheShop()
        {
            PlayLevel("level_1");
            Start.Commands.Execute("call Shop OpenSkillTree");
            Start.Commands.Execute("call NormalClips_SkillPointsInShop_Perk Select");
            Start.Commands.Execute("click addCoinsButton");
            Start.Commands.Execute("click buyButton");
            Assert.Equal(1, StatType.NormalClips_SkillPointsInShop_Perk.Level());
            Start.Commands.Execute("press Escape");

            Start.Commands.Execute("call Shop OpenShop");
            ShopItemView clip = Object.FindObjectsOfType<ShopItemView>().Single(v => v.ItemConfig?.ItemType == ItemType.Shop_Gold_Clip);
            int level = StatType.GoldCoin_Shop_Mp.Level();
            Character.Current.Inventory.Get(PPRHD_ResourceType.coins).Add(clip.Cost);
            clip.OnPressedBuy();
            Assert.Equal(level + 1, StatType.GoldCoin_Shop_Mp.Level());
            Assert.DoesNotContain(Logged, l => l.StartsWith("Warning: Tint"));
        }

        // The explored map saved with a quick save is put on the level's map as the quick save loads.
        [Fact]
        public void QuickLoad_AppliesTheSavedExploredMap()
        {
            PlayLevel("level_1");
            Start.Commands.Execute("press F5");
            WaitForWrites();
            Start.Commands.Execute("press F9");
            PlayAfterLoading();
            Assert.Contains("Log: [MapManager] Exploration mask applied to exploredRT", Logged);
        }

        // The character picked in the pause window's character change is the one the restarted level plays.
        [Fact]
        public void PauseCharacterChange_RestartsWithThePickedCharacter()
        {
            PlayLevel("level_1").Resolve<Progress.IGameProfilesService>().Current.UnlockCharacter(CharacterType.Speedrunner);
            Start.Commands.Execute("press Escape");
            Start.Commands.Execute("call PauseWindow ChangeCharacter");
            Start.Commands.Execute("click Yes");
            Object.FindObjectsOfType<Characters.UI.CharacterGridView>().Single(c => c.Character.Type == CharacterType.Speedrunner)
                .GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Start.Commands.Execute("click startButton");
            PlayAfterLoading();
            Assert.Equal(CharacterType.Speedrunner, Character.Current.Type);
        }
    }
}
