// The level content the start builds for play (explosions, the zombie, pickups, targets and hints, saved objects, the
// HUD), driven from the start's commands in level_1.
using System.Linq;
using Gameplay;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LevelContentTests : GameTest
    {
        private bool NoErrors() => !Logged.Any(l => l.StartsWith("Error") || l.StartsWith("Exception"));

        // A thrown grenade that goes off and a thrown pencil bomb that is blown up each set off an explosion, without error.
        [Fact]
        public void GrenadeAndPencilBomb_Explode()
        {
            PlayLevel("level_1");
            foreach (string line in new[] { "call Player PickUp Grenades", "call Player AddResourceAmount ammo_grenades 5", "press 5", "wait 1", "press FirePrimary" })
                Start.Commands.Execute(line);
            var grenade = Object.FindObjectOfType<GrenadeProjectile>();
            Assert.NotNull(grenade);
            grenade.Detonate();
            Engine.Step();
            Assert.Single(Object.FindObjectsOfType<PPRHD_Explosion>());

            Start.Commands.Execute("call PPRHD_info_player_start GiveAllWeapons");
            Start.Commands.Execute("press B");
            var bomb = Object.FindObjectOfType<PPRHD_Destructibe_Explosive>();
            Assert.NotNull(bomb);
            bomb.InstantDeath(new PPRHD_Damage(100f));
            Engine.Step();
            Assert.Equal(2, Object.FindObjectsOfType<PPRHD_Explosion>().Length);
            Assert.True(NoErrors());
        }

        // A chasing zombie put next to the player goes into its attack; killed, it drops a coin. Six killed leave more
        // gibs than the gore manager keeps, which go back to the pool.
        [Fact]
        public void Zombie_AttacksThePlayerItReaches_DropsLootWhenKilled()
        {
            PlayLevel("level_1");
            Start.Commands.Execute("call Spawner SpawnEnemies Zombie 6 false Chase");
            var zombie = Object.FindObjectOfType<AI.Behaviours.Zombie>();
            Start.Commands.Execute("wait 5f");
            Assert.Equal(PPRHD_AI_State.Chase, zombie.CurrentStateType);
            zombie.transform.position = PPRHD_player_locomotion_rb.Instance.transform.position + Vector3.forward;
            Start.Commands.Execute("wait 5f");
            Assert.Equal(PPRHD_AI_State.Attack1, zombie.CurrentStateType);

            foreach (var z in Object.FindObjectsOfType<AI.Behaviours.Zombie>())
                z.Health.Damage(new PPRHD_Damage(100000f));
            Start.Commands.Execute("wait 1");
            Assert.Contains(Object.FindObjectsOfType<PPRHD_ItemPickup>(), p => p.PprhdPickupType == PPRHD_ItemPickupType.coin);
            Assert.True(NoErrors());
        }

        // A health pickup heals its kind's amount; a picked-up key shows its icon on the HUD.
        [Fact]
        public void Pickups_HealTheirAmount_AKeyShowsOnTheHud()
        {
            PlayLevel("level_1");
            var health = Object.FindObjectOfType<PPRHD_Player_Health>();
            health.Damage(new PPRHD_Damage(50f) { IgnoreInvFrames = true });
            var redKey = Start.Wire.Find("RedKey").GetComponent<UnityEngine.UI.Image>();
            Assert.False(redKey.enabled);
            foreach (string pickup in new[] { "health", "key_red" })
            {
                Start.Commands.Execute("call Game SpawnPickup " + pickup + " 0,0,3");
                Start.Commands.Execute("wait 1");
                Start.Commands.Execute("call " + pickup + "(Clone) start_magnet");
                Start.Commands.Execute("wait 2");
            }

            Assert.Equal(75f, health.HealthAmount);
            Assert.True(redKey.enabled);
        }

        // Using the button (state 0's target: E, inside it) moves the level on to the door, whose hint line replaces the
        // button's. The blue key door refuses E until the blue keycard is picked up.
        [Fact]
        public void UsingTheButton_AdvancesTheLevelAndShowsTheNextHint_TheKeyDoorWantsItsKey()
        {
            PlayLevel("level_1");
            var states = Start.Wire.Find("PPRHD_info_player_start").GetComponent<LevelStates>();
            string Hints() => string.Join("|", Object.FindObjectsOfType<Gameplay.UI.LevelTargetHint>()
                .Select(h => h.GetComponentInChildren<TMPro.TMP_Text>().text));
            Assert.Equal((0, "Press the button"), (states.CurrentStateIndex.Value, Hints()));
            foreach (string line in new[] { "enter Button", "press E", "leave Button", "wait 2" })
                Start.Commands.Execute(line);
            Assert.Equal((1, "Open the door"), (states.CurrentStateIndex.Value, Hints()));

            var door = Start.Wire.Find("KeyDoor").GetComponent<PPRHD_Door>();
            Start.Commands.Execute("enter KeyDoor");
            Start.Commands.Execute("press E");
            Assert.Equal((false, "You need the blue keycard"), (door.IsOpened, Start.Wire.Find("Messenger").GetComponent<TMPro.TMP_Text>().text));
            Start.Commands.Execute("enter BlueKeycard");
            Start.Commands.Execute("press E");
            Assert.True(door.IsOpened);
        }

        // A door opened, a coin spawned and a secret found before a quick save are open, back and counted after the quick
        // load, though the door was closed and the coin taken in between.
        [Fact]
        public void QuickLoad_KeepsTheOpenedDoorAndTheSpawnedCoin()
        {
            PlayLevel("level_1");
            foreach (string line in new[] { "call Door DoorOpen", "wait 2", "call Game SpawnPickup coin 0,0,8", "wait 1", "enter Secret", "press F5" })
                Start.Commands.Execute(line);
            WaitForWrites();
            foreach (string line in new[] { "call Door DoorClose", "wait 2", "call coin(Clone) start_magnet", "wait 2" })
                Start.Commands.Execute(line);
            Assert.False(Start.Wire.Find("Door").GetComponent<PPRHD_Door>().IsOpened);
            Assert.Null(Start.Wire.Find("coin(Clone)"));

            Start.Commands.Execute("press F9");
            PlayAfterLoading();
            Start.Commands.Execute("wait 1");
            Assert.True(Start.Wire.Find("Door").GetComponent<PPRHD_Door>().IsOpened);
            Assert.NotNull(Start.Wire.Find("coin(Clone)"));
            Assert.True(PPRHD_Game.Instance.IsSecretCounted("level_1_secret"));
        }
    }
}
