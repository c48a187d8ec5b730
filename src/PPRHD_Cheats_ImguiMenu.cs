/*
 * Draws a debug cheat menu with Unity IMGUI buttons on top of the key toggle in the base window,
 * which calls ShowIMGUIStuff from OnGUI only while the menu is shown. ShowIMGUIStuff lays out a
 * left column of 160x20 buttons, stacked by a running y offset, and DrawModelCheats adds a second
 * column at x=160. Spawn buttons place objects where a ray from the screen centre hits, as found
 * by GetCursorPosition. Each action calls scene singletons or Zenject-injected services directly,
 * so the injected fields must be filled before the menu is opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Characters;
using Characters.Stats;
using StateMachine;
using StateMachine.States;
using UnityEngine;
using Unity.Mathematics;
using Zenject;
using Gameplay;
using Progress;
using Saves;
using Features;
using Lore;

public class PPRHD_Cheats_ImguiMenu : PprhdImguiBaseWindow
{
    /// <summary>
    /// Only colliders on these layers can stop the centre-screen ray in GetCursorPosition.
    /// </summary>
    [SerializeField] private LayerMask cursorLayerMask;
    /// <summary>
    /// Each entry gets its own button, and array order sets their vertical order starting at y=80.
    /// </summary>
    private static readonly PlayerBuffType[] BuffCheats =
    {
        PlayerBuffType.Damage,
        PlayerBuffType.FireRate,
        PlayerBuffType.Akimbo,
        PlayerBuffType.Invulnerability
    };

    [Inject] private PPRHD_EnemyManager _enemyManager;
    [Inject] private PPRHD_GameData _gameData;
    [Inject] private IWeapons _weapons;
    [Inject] private IGameProfile _gameProfile;
    [Inject] private ILevelsConfig _levelsConfig;
    [Inject] private ILevelProgress _levelProgress;
    [Inject] private IAbilities _abilities;
    [Inject] private ILoreService _loreService;
    [Inject] private IFeaturesAvailabilityService _featuresAvailabilityService;
    [Inject] private CharactersConfigs _charactersConfigs;
    /// <summary>
    /// Cache behind ModelCheats; it stays null until that property is first read.
    /// </summary>
    private CharacterType[] _modelCheats;

    protected override void ShowIMGUIStuff()
    {
        base.ShowIMGUIStuff();

        // This is computed once per GUI pass, before any button is checked, so every spawn button
        // in the pass uses the same point. Because OnGUI runs for several events per frame, the
        // raycast repeats for each of them.
        var cursorPosition = GetCursorPosition();

        if (GUI.Button(new Rect(0, 0, 160, 20), $"GOD MODE"))
        {
            // Flips the current flag, so a second press restores it, and the message shows the new
            // value.
            PPRHD_player_locomotion_rb.Instance.Health.Immortal = !PPRHD_player_locomotion_rb.Instance.Health.Immortal;
            PPRHD_player_feedback.Instance.DrawMessageGameplay($"GOD MODE {PPRHD_player_locomotion_rb.Instance.Health.Immortal}", false, true, false);
        }

        if (GUI.Button(new Rect(0, 20, 160, 20), $"ALL WEAPONS"))
        {
            GiveAllWeapons();
        }

        if (GUI.Button(new Rect(0, 40, 160, 20), $"HEAL 100%"))
        {
            PPRHD_player_locomotion_rb.Instance.Health.Heal(200, false, true, true);
        }

        if (GUI.Button(new Rect(0, 60, 160, 20), $"ALL PENCIL POWERS"))
        {
            _weapons.Get<PPRHD_WPN_Pencil>().UnlockDrawing(PPRHD_Pencil_mode.RealityHacker);
            _weapons.Get<PPRHD_WPN_Pencil>().UnlockDrawing(PPRHD_Pencil_mode.Bombs);
            _weapons.Get<PPRHD_WPN_Pencil>().UnlockDrawing(PPRHD_Pencil_mode.Vandalism);
        }

        // The first four buttons sit at fixed rows 0 to 60, and from here y accumulates 20 per
        // button. With the four buff types, the BuffRandom button lands at y=160.
        var y = 80;
        foreach (var buffType in BuffCheats)
        {
            if (GUI.Button(new Rect(0, y, 160, 20), $"BUFF {buffType}"))
                PlayerBuffs.Of(PPRHD_player_locomotion_rb.Instance.gameObject).Apply(buffType);

            y += 20;
        }

        if (GUI.Button(new Rect(0, y, 160, 20), $"Summon BuffRandom"))
        {
            // Offset one unit above the hit point.
            PPRHD_Game.Instance.SpawnPickup(PPRHD_ItemPickupType.buff_random, cursorPosition + Vector3.up);
        }
        y += 20;

        // One button per archetype in the game data, so the length of this list shifts every
        // button below it.
        foreach (var enemyType in _gameData.EnemyArchetypesList)
        {
            if (GUI.Button(new Rect(0, y, 160, 20), $"Summon {enemyType.EnemyType}"))
            {
                // Spawned at the cursor point with identity rotation, and its default state is
                // started right away.
                _enemyManager.SpawnEnemy(enemyType.EnemyType, cursorPosition, quaternion.identity).RunDefaultState();
            }

            y += 20;
        }

        if (GUI.Button(new Rect(0, y, 160, 20), $"Summon ExplosiveBarrel"))
        {
            SpawnExplosiveBarrel(cursorPosition);
        }
        y += 20;

        if (GUI.Button(new Rect(0, y, 160, 20), $"GIVE 100% blood"))
        {
            PPRHD_player_inventory.Instance.AddResourceAmount(PPRHD_ResourceType.blood, 9999f);
        }
        y += 20;

        if (GUI.Button(new Rect(0, y, 160, 20), $"UnlockAllCharacters"))
        {
            _gameProfile.UnlockCharacter(CharacterType.Hp1);
            _gameProfile.UnlockCharacter(CharacterType.Golden);
            _gameProfile.UnlockCharacter(CharacterType.Jeb);
            _gameProfile.UnlockCharacter(CharacterType.Ghost);
            _gameProfile.UnlockCharacter(CharacterType.Speedrunner);
            _gameProfile.UnlockCharacter(CharacterType.Otherworlder);
            
        }
        y += 20;

        if (GUI.Button(new Rect(0, y, 160, 20), $"UnlockAllLevels"))
        {
            foreach (var level in _levelsConfig.Levels)
                _gameProfile.SetLevelAsAvailable(level);
        }
        y += 20;
        
        if (GUI.Button(new Rect(0, y, 160, 20), $"GiveMaxStyle"))
        {
            PPRHD_Game.Instance.UpdateComboMeter(PPRHD_Combos.Cheat);
            PPRHD_player_inventory.Instance.AddResourceAmount(PPRHD_ResourceType.coins, 9999f);
        }
        y += 20;

        if (GUI.Button(new Rect(0, y, 160, 20), "GiveBadTime"))
        {
            _levelProgress.LevelStats.IncreaseTime(9999f);
        }
        y += 20;
        
        if (GUI.Button(new Rect(0, y, 160, 20), "+1 HOUR TIME"))
        {            
            AddOneHourTime();
        }
        y += 20;
        
        if (GUI.Button(new Rect(0, y, 160, 20), $"HESOYAM"))
        {
            PPRHD_player_inventory.Instance.AddResourceAmount(PPRHD_ResourceType.coins, 999999f);
            PPRHD_player_inventory.Instance.AddResourceAmount(PPRHD_ResourceType.gold_coins, 999999f);
        }
        y += 20;

        if (GUI.Button(new Rect(0, y, 160, 20), "1 HP"))
        {
            PPRHD_player_locomotion_rb.Instance.Health.HealthAmount = 1f;
        }
        y += 20;

        if (GUI.Button(new Rect(0, y, 160, 20), "ALL LORE"))
        {
            _loreService.UnlockAll();
        }
        y += 20;

        // The button is drawn and its click consumed either way; the Instance check only gates the
        // action.
        if (GUI.Button(new Rect(0, y, 160, 20), "SURVIVAL +5 MIN") && Survival.SurvivalMode.Instance != null)
        {
            // 300 seconds is five minutes.
            Survival.SurvivalMode.Instance.Stats.Time.Value += 300f;
        }
        y += 20;

        // The cast with ?. makes the survival call do nothing when Instance is null or not a
        // SurvivalMode. The message is still drawn.
        if (GUI.Button(new Rect(0, y, 160, 20), "SURVIVAL +10 MIN SPAWN"))
        {
            (Survival.SurvivalMode.Instance as Survival.SurvivalMode)?.CheatAddClassicTime(600f);
            PPRHD_player_feedback.Instance?.DrawMessageGameplay("+10 MIN SURVIVAL", false, true, false);
        }
        y += 20;

        // Both singletons must exist or the click does nothing.
        if (GUI.Button(new Rect(0, y, 160, 20), "SURVIVAL +100000 SCORE") &&
            Survival.SurvivalMode.Instance != null &&
            PPRHD_ComboMeter.Instance != null)
        {
            PPRHD_ComboMeter.Instance.AddSessionScore(100000);
        }
        y += 20;

        if (GUI.Button(new Rect(0, y, 160, 20), "SURVIVAL FINISH WAVE"))
        {
            (Survival.SurvivalMode.Instance as Survival.SurvivalMode)?.CheatFinishWave();
        }
        y += 20;

        // The label is rebuilt every pass from the feature state, so it always shows the current
        // ON/OFF.
        if (GUI.Button(new Rect(0, y, 160, 20), LegSkinsCheatLabel))
        {
            ToggleLegSkins();
        }

        // The second column starts at x=160, just right of the 160-wide first column.
        DrawModelCheats(160);
    }

    /// <summary>
    /// Draws its own column at the given x, with y restarting at 0. The button matching the active
    /// CheatModel is prefixed with "&gt; ".
    /// </summary>
    private void DrawModelCheats(int x)
    {
        // Read once before the buttons, so after a click the "> " marker moves only on the next
        // GUI pass.
        var currentType = MELDEVO_ThirdPersonView.CheatModel;
        float y = 0f;

        if (GUI.Button(new Rect(x, y, 160, 20), ThirdPersonCheatLabel))
        {
            ToggleThirdPerson();
        }
        y += 20;

        if (GUI.Button(new Rect(x, y, 160, 20), GhostCheatLabel))
        {
            ToggleGhost();
        }
        y += 20;

        // None stands for automatic model choice, and this button resets to it.
        if (GUI.Button(new Rect(x, y, 160, 20), currentType == CharacterType.None
                ? "> TP MODEL AUTO"
                : "TP MODEL AUTO"))
        {
            SetCheatModel(CharacterType.None);
        }
        y += 20;

        foreach (var type in ModelCheats)
        {
            bool selected = currentType == type;

            if (GUI.Button(new Rect(x, y, 160, 20),
                    (selected ? "> TP MODEL " : "TP MODEL ") + type))
            {
                SetCheatModel(type);
            }

            y += 20;
        }
    }

    /// <summary>
    /// Lists each enum value except None whose character config exists and has a Preview, in
    /// Enum.GetValues order. The list is built once and cached, so later config changes are not
    /// picked up.
    /// </summary>
    private CharacterType[] ModelCheats
    {
        get
        {
            if (_modelCheats != null)
                return _modelCheats;

            var result = new List<CharacterType>();

            foreach (CharacterType type in Enum.GetValues(typeof(CharacterType)))
            {
                if (type == CharacterType.None)
                    continue;

                // Unity's bool conversion is false for a null or destroyed object, which leaves
                // the result empty.
                if (_charactersConfigs &&
                    _charactersConfigs.TryGetConfig(type, out var config) &&
                    config.Preview != null)
                {
                    result.Add(type);
                }
            }

            // An empty array is still non-null, so an empty result is cached and never rebuilt.
            _modelCheats = result.ToArray();
            return _modelCheats;
        }
    }

    /// <summary>
    /// Writes the static model choice; the message shows AUTO for None.
    /// </summary>
    private void SetCheatModel(CharacterType type)
    {
        MELDEVO_ThirdPersonView.CheatModel = type;

        PPRHD_player_feedback.Instance?.DrawMessageGameplay(
            $"TP MODEL {(type == CharacterType.None ? "AUTO" : type.ToString())}",
            false,
            true,
            false);
    }

    private void AddOneHourTime()
    {
        // 3600 seconds is one hour.
        _levelProgress.LevelStats.IncreaseTime(3600f);
        PPRHD_player_feedback.Instance?.DrawMessageGameplay("+1 HOUR TIME", false, true, false);
    }

    private string LegSkinsCheatLabel =>
        $"LEG SKINS {(_featuresAvailabilityService.IsAvailable(FeatureType.LegSkins) ? "ON" : "OFF")}";

    private void ToggleLegSkins()
    {
        // Reads the current availability and writes its opposite; ToggleThirdPerson follows the
        // same pattern.
        bool enabled = !_featuresAvailabilityService.IsAvailable(FeatureType.LegSkins);
        _featuresAvailabilityService.AffectAvailability(FeatureType.LegSkins, enabled);
        PPRHD_player_feedback.Instance?.DrawMessageGameplay($"LEG SKINS {(enabled ? "ON" : "OFF")}", false, true, false);
    }

    private string GhostCheatLabel =>
        $"BE GHOST {(PPRHD_player_locomotion_rb.CheatGhost ? "ON" : "OFF")}";

    private void ToggleGhost()
    {
        // Turning this on sets the third-person model to Ghost, and turning it off resets it to
        // None, the same as TP MODEL AUTO.
        bool enabled = !PPRHD_player_locomotion_rb.CheatGhost;
        MELDEVO_ThirdPersonView.CheatModel = enabled ? CharacterType.Ghost : CharacterType.None;
        PPRHD_player_feedback.Instance?.DrawMessageGameplay($"BE GHOST {(enabled ? "ON" : "OFF")}", false, true, false);
    }

    private string ThirdPersonCheatLabel =>
        $"THIRD PERSON {(_featuresAvailabilityService.IsAvailable(FeatureType.ThirdPerson) ? "ON" : "OFF")}";

    private void ToggleThirdPerson()
    {
        bool enabled = !_featuresAvailabilityService.IsAvailable(FeatureType.ThirdPerson);
        _featuresAvailabilityService.AffectAvailability(FeatureType.ThirdPerson, enabled);
        PPRHD_player_feedback.Instance?.DrawMessageGameplay($"THIRD PERSON {(enabled ? "ON" : "OFF")}", false, true, false);
    }

    private void SpawnExplosiveBarrel(Vector3 position)
    {
        PPRHD_Game.Instance.SpawnRandomObj(PPRHD_SpawnableObjects.ExplosiveBarrel, position + Vector3.up);
    }

    /// <summary>
    /// Picks up every listed weapon, unlocks the pencil, heal and flashlight abilities, and adds
    /// large resource amounts. It then maxes gun and flashlight upgrades for the current character,
    /// if there is one.
    /// </summary>
    public void GiveAllWeapons()
    {
        var weaponManager = PPRHD_player_weapon_manager.Instance;

        weaponManager.PickUp(PPRHD_weapon_type.Pencil);

        _abilities.Unlock(AbilityType.Pencil_Use);
        _abilities.Unlock(AbilityType.Pencil_Bomb);
        _abilities.Unlock(AbilityType.Pencil_Erase);

        _abilities.Unlock(AbilityType.Heal);

        weaponManager.PickUp(PPRHD_weapon_type.Pistol);
        weaponManager.PickUp(PPRHD_weapon_type.Shotgun);
        weaponManager.PickUp(PPRHD_weapon_type.MachineGun);
        weaponManager.PickUp(PPRHD_weapon_type.RailGun);
        weaponManager.PickUp(PPRHD_weapon_type.RocketLauncher);
        weaponManager.PickUp(PPRHD_weapon_type.Nuke);

        // The inventory is taken from the player's GameObject here, whereas the menu buttons use
        // PPRHD_player_inventory.Instance.
        var inventory = PPRHD_player_locomotion_rb.Instance.GetComponent<PPRHD_player_inventory>();

        inventory.AddResourceAmount(PPRHD_ResourceType.ammo_machinegun, 9999999f);
        inventory.AddResourceAmount(PPRHD_ResourceType.ammo_pistol, 9999999f);
        inventory.AddResourceAmount(PPRHD_ResourceType.ammo_shotgun, 99999f);
        inventory.AddResourceAmount(PPRHD_ResourceType.ink, 999999f);
        inventory.AddResourceAmount(PPRHD_ResourceType.ammo_railgun, 999999f);
        inventory.AddResourceAmount(PPRHD_ResourceType.ammo_grenades, 999999f);
        inventory.AddResourceAmount(PPRHD_ResourceType.ammo_rockets, 999999f);
        inventory.AddResourceAmount(PPRHD_ResourceType.ammo_nuke, 999999f);
        inventory.AddResourceAmount(PPRHD_ResourceType.blood, 999999f);
        UnlockAllGunNodes();
        _abilities.Unlock(AbilityType.Flashlight);
        // Upgrades need a current character; when there is none, this step is skipped silently, as
        // in UnlockAllGunNodes.
        if (Character.Current != null)
            UpgradeToMax(Character.Current, StatType.FlashlightLevel_Upgrade);
    }

    /// <summary>
    /// For each possible weapon, maxes its akimbo and secondary-fire stats for the current
    /// character's game mode.
    /// </summary>
    private void UnlockAllGunNodes()
    {
        var character = Character.Current;
        if (character == null)
            return;

        foreach (var weapon in _weapons.AllPossibleWeapons)
        {
            UpgradeToMax(character, weapon.AkimboStat(character.GameMode));
            UpgradeToMax(character, weapon.Fire2Stat(character.GameMode));
        }
    }

    /// <summary>
    /// Calls TryUpgrade until it returns false, so the loop relies on upgrades eventually failing.
    /// None is skipped because there is no stat to raise.
    /// </summary>
    private static void UpgradeToMax(Character character, StatType statType)
    {
        if (statType == StatType.None)
            return;

        while (character.TryUpgrade(statType, true))
        {
        }
    }

    /// <summary>
    /// Casts a ray through the viewport centre (0.5, 0.5), up to 100 units, against
    /// cursorLayerMask. On a miss it returns the world origin, so a barrel would then spawn at (0,
    /// 1, 0).
    /// </summary>
    Vector3 GetCursorPosition()
    {
        if (Physics.Raycast(Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)), out var hit, 100f,
                cursorLayerMask))
            return hit.point;

        return Vector3.zero;
    }
}
