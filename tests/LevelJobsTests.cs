// Playing a level: the start boots to the main menu, a level is loaded as the debug
// menu does, then the game is driven with the start's commands.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Progress;
using StateMachine;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

namespace Tests
{
    public class LevelJobsTests : GameTest
    {
        private static bool InState(string state) => Start.Commands.CurrentState() == state;

        private static bool Open(string window) => Start.Commands.OpenWindows().Contains(window);

        // Loading a level goes through the level's initialization to ready-to-play and, past the loading screen, to play.
        [Fact]
        public void LevelStart_InitializesThenPlays()
        {
            var states = new List<string>();
            PlayLevel("level_1", c => c.Resolve<IGameStateMachine>().CurrentState.Skip(1).Subscribe(s => states.Add(s.GetType().Name)));
            Start.Commands.Execute("wait 1");

            Assert.Equal(new[] { "LoadingState", "LevelInitializationState", "ReadyToPlayState", "PlayState" }, states);
            Assert.Equal("level_1", SceneManager.GetActiveScene().name);
        }

        // Escape opens the pause window (PauseState); its Continue button goes back to play; its main menu button
        // asks, and Yes loads the main menu.
        [Fact]
        public void PauseMenu_ContinuesAndGoesToTheMainMenu()
        {
            PlayLevel("level_1");
            Start.Commands.Execute("press Escape");
            Assert.Equal(("PauseState", true), (Start.Commands.CurrentState(), Open("PPRHD_UI_PauseGameWindow")));
            Start.Commands.Execute("click continueButton");
            Assert.Equal(("PlayState", false), (Start.Commands.CurrentState(), Open("PPRHD_UI_PauseGameWindow")));

            Start.Commands.Execute("press Escape");
            Start.Commands.Execute("click mainMenuButton");
            Assert.True(Open("DialogPopup"));
            Start.Commands.Execute("click Yes");
            Assert.True(Start.Commands.RunUntil(() => InState("MainMenuState"), 60f));
            Assert.Equal("Main_Menu", SceneManager.GetActiveScene().name);
        }

        // Standing in the fire hazard sets the player on fire, which burns on after he leaves it (out of the fire) until its
        // time is up. A fatal hit puts the game in DeadState with the game-over screen (autosplit reports death); its restart
        // button (confirmed) loads the level again.
        [Fact]
        public void PlayerDeath_OpensGameOverAndRestarts()
        {
            PlayLevel("level_1");
            var health = Object.FindObjectOfType<PPRHD_Player_Health>();
            var effects = health.GetComponent<MELDEVO_StatusEffectManager>();
            Start.Commands.Execute("enter Hazard");
            Start.Commands.Execute("wait 3");
            Assert.True(health.HealthAmount < 100f && effects.IsStatusEffectRunning("fire") && PPRHD_HazardSurface.IsPlayerInFire);
            Start.Commands.Execute("leave Hazard");
            Start.Commands.Execute("wait 5");
            Assert.True(effects.IsStatusEffectRunning("fire") && !PPRHD_HazardSurface.IsPlayerInFire);
            Start.Commands.Execute("wait 10");
            Assert.False(effects.IsStatusEffectRunning("fire"));
            Start.Commands.Execute("call Player Damage 1000");
            Assert.True(Start.Commands.RunUntil(() => InState("DeadState") && Open("PPRHD_UI_GameOverScreen"), 10f));
            Start.Commands.Execute("wait 1f");
            Assert.Equal(AutosplitData.State.Death, AutosplitData.state);
            Start.Commands.Execute("click restartButton");
            Start.Commands.Execute("click Yes");
            Assert.True(Start.Commands.RunUntil(() => InState("LoadingState"), 1f));
            Assert.True(Start.Commands.RunUntil(() => InState("ReadyToPlayState"), 60f));
            Assert.Equal("level_1", SceneManager.GetActiveScene().name);
            Assert.False(Open("PPRHD_UI_GameOverScreen"));
        }

        // The exit's trigger ends the level: victory opens the level-end screen, writes the LevelEnd save and makes the
        // next level available; a character unlocked in the level shows its unlock root until continued; the screen
        // counts the secret found of the level's one and its lore (none found of one); its next-level button, shown once
        // the results are counted, loads the next level.
        [Fact]
        public void Victory_SavesUnlocksAndGoesToTheNextLevel()
        {
            IGameProfile profile = PlayLevel("level_1").Resolve<IGameProfilesService>().Current;
            Assert.DoesNotContain("level_2", profile.AvailableLevels);
            profile.UnlockCharacter(Characters.CharacterType.Ghost);
            Start.Commands.Execute("enter Secret");
            Start.Commands.Execute("enter Trigger");
            Assert.True(Start.Commands.RunUntil(() => InState("VictoryState") && Open("PPRHD_UI_LevelEndScreen"), 10f));
            SavedGame save = profile.GetLastSave();
            Assert.Equal((SaveType.LevelEnd, "level_1"), (save.SaveType, save.CurrentLevel));
            Assert.Contains("level_2", profile.AvailableLevels);
            WaitForWrites();
            Assert.Contains("\"id\":" + save.Id, File.ReadAllText(Path.Combine(DataFolder, "Saves", "save1.json")));

            GameObject ghost = Start.Wire.Find("CharacterUnlockGhost");
            Assert.True(Start.Commands.RunUntil(() => ghost.activeInHierarchy, 60f));
            Assert.Equal("Ghost", ghost.GetComponent<TMPro.TMP_Text>().text);
            Assert.True(Start.Commands.RunUntil(() => Start.Wire.Find("perfectContinueButton").activeInHierarchy, 10f));
            Start.Commands.Execute("wait 1");
            Start.Commands.Execute("click perfectContinueButton");
            var next = Start.Wire.Find("nextLevelButton").GetComponent<UnityEngine.UI.Button>();
            Assert.True(Start.Commands.RunUntil(() => next.IsActive() && next.IsInteractable(), 60f));
            string Counter(string label) => Object.FindObjectsOfType<PPRHD_YouWin_ScoreEntry>().Select(e => e.transform)
                .Single(e => e.Find("label").GetComponent<TMPro.TMP_Text>().text == label).Find("counter").GetComponent<TMPro.TMP_Text>().text;
            Assert.Equal(("1 / 1", "0 / 1"), (Counter("Secrets"), Counter("Lore")));
            Start.Commands.Execute("click nextLevelButton");
            Assert.True(Start.Commands.RunUntil(() => InState("ReadyToPlayState"), 60f));
            Assert.Equal("level_2", SceneManager.GetActiveScene().name);
        }

        // With every weapon (the game's own cheat), number key 2 takes the shotgun and 1 the pistol back; a shot
        // spends one pistol round from the inventory.
        [Fact]
        public void Weapons_NumberKeysSwitchAndFiringSpendsAmmo()
        {
            PlayLevel("level_1");
            Start.Commands.Execute("call PPRHD_info_player_start GiveAllWeapons");
            var weapons = PPRHD_player_weapon_manager.Instance;
            var inventory = Object.FindObjectOfType<PPRHD_player_inventory>();
            Start.Commands.Execute("press 2");
            Start.Commands.Execute("wait 1");
            Assert.Equal(PPRHD_weapon_type.Shotgun, weapons.EquippedWeapon.myWeaponType);
            Start.Commands.Execute("press 1");
            Start.Commands.Execute("wait 1");
            Assert.Equal(PPRHD_weapon_type.Pistol, weapons.EquippedWeapon.myWeaponType);
            float ammo = inventory.GetResourceAmount(PPRHD_ResourceType.ammo_pistol);
            Assert.True(ammo > 0);

            Start.Commands.Execute("press FirePrimary");
            Start.Commands.Execute("wait 1");
            Assert.Equal(ammo - 1, inventory.GetResourceAmount(PPRHD_ResourceType.ammo_pistol));
        }

        // Pickups the game spawns fly to the player once their magnet starts: a coin adds a coin to the inventory,
        // a damage buff applies its buff.
        [Fact]
        public void Pickups_MagnetToThePlayerAndApply()
        {
            PlayLevel("level_1");
            var player = PPRHD_player_locomotion_rb.Instance;
            var inventory = Object.FindObjectOfType<PPRHD_player_inventory>();
            float coins = inventory.GetResourceAmount(PPRHD_ResourceType.coins);
            Vector3 near = player.transform.position + new Vector3(0, 0, 5);
            PPRHD_ItemPickup coin = PPRHD_Game.Instance.SpawnPickup(PPRHD_ItemPickupType.coin, near);
            PPRHD_ItemPickup buff = PPRHD_Game.Instance.SpawnPickup(PPRHD_ItemPickupType.buff_damage, near);
            Engine.RunFor(0.2f);
            Assert.Equal(coins, inventory.GetResourceAmount(PPRHD_ResourceType.coins));
            Assert.False(Gameplay.PlayerBuffs.Of(player.gameObject).IsActive(Gameplay.PlayerBuffType.Damage));

            coin.start_magnet();
            buff.start_magnet();
            Engine.RunFor(2f);
            Assert.Equal(coins + 1, inventory.GetResourceAmount(PPRHD_ResourceType.coins));
            Assert.True(Gameplay.PlayerBuffs.Of(player.gameObject).IsActive(Gameplay.PlayerBuffType.Damage));
            Assert.True(Gameplay.PlayerBuffs.DamageMultiplier > 1f);
        }

        // The level's door opens and closes-and-locks (no longer usable); RunNextState advances the level's
        // targets from the button (state 0) to the door (state 1), then to the exit; `enter` raises the player's trigger
        // event on the exit zone, which counts as triggered and its level target as reached.
        [Fact]
        public void DoorsAndLevelTargets_ChangeState()
        {
            PlayLevel("level_1");
            var door = Start.Wire.Find("Door").GetComponent<PPRHD_Door>();
            Assert.Equal((false, true), (door.IsOpened, door.ShowUseButton));
            Start.Commands.Execute("call Door DoorOpen");
            Engine.RunFor(2f);
            Assert.True(door.IsOpened);
            Start.Commands.Execute("call Door DoorCloseAndLock");
            Engine.RunFor(2f);
            Assert.Equal((false, false, false), (door.IsOpened, door.Usable, door.ShowUseButton));

            // The level start's own LevelStates (the one holding the level's targets) began with state 0, the button.
            var states = Start.Wire.Find("PPRHD_info_player_start").GetComponent<Gameplay.LevelStates>();
            Assert.Equal(0, states.CurrentStateIndex.Value);
            Assert.Equal("Button", Assert.Single(states.StateTargets).Object.name);
            Start.Commands.Execute("call PPRHD_info_player_start RunNextState");
            Assert.Equal(1, states.CurrentStateIndex.Value);
            Assert.Same(door.gameObject, Assert.Single(states.StateTargets).Object);
            var trigger = Start.Wire.Find("Trigger").GetComponent<MELDEVO_Trigger>();
            Start.Commands.Execute("call PPRHD_info_player_start RunNextState");
            Assert.True(Assert.Single(states.StateTargets).IsAvailable);
            Assert.False(trigger.IsTriggeredOnce);

            Start.Commands.Execute("enter Trigger");
            Start.Commands.Execute("wait 2f");
            Assert.True(trigger.IsTriggeredOnce);
            Assert.DoesNotContain(states.StateTargets, t => t.IsAvailable);
            Assert.DoesNotContain(Logged, l => l.StartsWith("Error") || l.StartsWith("Exception"));
        }

        // The level's spawner spawns an enemy that runs a state; a fatal hit kills it into gibs, the spawner
        // reports the death and the kill fills the combo meter. The combat director, once directing, spawns zombies at
        // its spawn points.
        [Fact]
        public void Enemies_SpawnRunAStateAndDie()
        {
            PlayLevel("level_1");
            var spawner = Start.Wire.Find("Spawner").GetComponent<PPRHD_AI_Spawner>();
            var combo = Object.FindObjectOfType<PPRHD_ComboMeter>();
            var died = new List<AI.Agents.IAgent>();
            spawner.OnEnemyDied.AddListener(died.Add);
            Assert.Empty(spawner.SpawnedEnemies);
            Start.Commands.Execute("call Spawner CustomSimpleForceSpawn");
            Start.Commands.Execute("wait 1");
            AI.Agents.IAgent enemy = Assert.Single(spawner.SpawnedEnemies);
            AI.AIState state = ((AI.Agents.AIAgentBase)enemy).CurrentState.Value;
            Assert.NotNull(state);
            Assert.False(enemy.Health.IsDead);
            Assert.Equal(0f, combo.CurrentAmountOfPoints);
            Assert.Null(Object.FindObjectOfType<PPRHD_Gibs>());

            enemy.Health.Damage(new PPRHD_Damage(100000f));
            Start.Commands.Execute("wait 1");
            Assert.True(enemy.Health.IsDead);
            Assert.NotNull(Object.FindObjectOfType<PPRHD_Gibs>());
            Assert.True(spawner.AllDead);
            Assert.Equal(new[] { enemy }, died);
            Assert.True(combo.CurrentAmountOfPoints > 0f);

            var director = Start.Wire.Find("Director").GetComponent<PPRHD_combat_director>();
            Start.Commands.Execute("call Director StartDirecting");
            Assert.True(Start.Commands.RunUntil(() => director.directorEnemies.Count > 0, 30f));
            Assert.All(director.directorEnemies, e => Assert.Contains(e.Position, director.spawn_points.Select(p => p.position)));
            Assert.Equal(2, director.spawn_points.Count);
        }

        // The level's encounter spawns its first wave; once its zombies die the wave is completed, and a wave that
        // doesn't start the next reports that once, not on every frame after.
        [Fact]
        public void Encounter_ReportsAFinishedWaveOnce()
        {
            PlayLevel("level_1");
            var encounter = Start.Wire.Find("Encounter").GetComponent<EncounterManager.Encounter>();
            encounter.waves[0].StartNext = false;
            var completed = new List<int>();
            encounter.OnWaveCompleted.AddListener(completed.Add);
            Start.Commands.Execute("call Encounter StartEncounter");
            Assert.True(Start.Commands.RunUntil(() => encounter.waves[0].SpawnedEnemies.Count == 2, 10f));

            foreach (AI.Agents.IAgent zombie in encounter.waves[0].SpawnedEnemies.ToList())
                zombie.Health.Damage(new PPRHD_Damage(100000f));
            Start.Commands.Execute("wait 2");
            Assert.Equal(new[] { 0 }, completed);
        }
    }
}
