/*
 * A per-scene MonoBehaviour that holds the level's settings and applies the player's
 * start-of-level state. It implements ILevelInfo and publishes itself as the static Instance in
 * Awake. Start points the global height fog at the main camera, waits two frames plus 0.01 s, then
 * runs PlayerSpawned. That wait is cancelled by OnDestroy. PlayerSpawned applies the character
 * preset, missing pencil abilities and the start flags for weapons and flashlight. Music, the
 * title and the input lock happen only on a fresh start. The remaining public methods are one-call
 * hooks for level scripts, such as the Jeb donation dialog, titles, saves, lore and combo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AtmosphericHeightFog;
using Characters;
using Characters.Stats;
using Controls;
using Inventory;
using Lore.UI;
using Progress;
using GarleRix.Scripting;
using Scenes;
using ShaderPrewarm;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using Cysharp.Threading.Tasks;
using Localization;
using DALDELOR.Scripts.ToolsEngine;
using UI.Dialogs;
using Zenject;
using Core;

public class PPRHD_info_player_start : MonoBehaviour, ILevelInfo
{
    [HeaderAttribute("LEVEL INFO")]
    public string NextLevel = "test_destruction_mission";
    public float timeMax = 300;
    public int killsMax= 1000;
    public int scoreMax = 1000000;
    [HeaderAttribute("LEVEL OPTIONS")]
    public bool autoShowLevelTitle = true;
    public float StartingHP = 100f;
    /// <summary>
    /// Zenject fills these fields when the object is injected. PlayerSpawned, SetupCharacter and
    /// JebDonation dereference them with no null checks, so the component must be injected before
    /// Start's delayed PlayerSpawned runs.
    /// </summary>
    [Inject] private IWeapons _weapons;
    [Inject] private IAbilities _abilities;
    [Inject] private IGameProfile _gameProfile;
    [Inject] private IInput _input;
    [Inject] private ISceneManager _sceneManager;
    [Inject] private IPlayerInventory _inventory;
    [Inject] private DialogPopup _dialogPopup;
    [Inject] private IUINotification _uiNotification;
    [Inject] private LoreMap _loreMap;
    [Inject] private Steam _steam;
    [Inject] private IMapManager mapManager;
    /// <summary>
    /// Rebuilt on every read: the active Unity scene's name is mapped to a localization key, and
    /// that key is localized.
    /// </summary>
    public String levelNameNormal
    {
        get
        {
            return LocalizationService.Localized(Scenes.SceneManager.GetLocalizationKey(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name));
        }
    }
    
    /// <summary>
    /// FormerlySerializedAs lets Unity load values stored under the field name req_setup into this
    /// field. SpawnLevelRequirements instantiates this prefab.
    /// </summary>
    [FormerlySerializedAs("req_setup")] public GameObject req_setup2;

    private HeightFogGlobal _heightFogGlobal;
    /// <summary>
    /// AddTrigger keeps this list free of duplicates, but allLevelTriggers returns the same list
    /// object, so callers can add to it directly.
    /// </summary>
    private List<MELDEVO_Trigger> _allLevelTriggers = new List<MELDEVO_Trigger>();

    string ILevelInfo.NextLevel
    {
        get => NextLevel;
        set => NextLevel = value;
    }
    int ILevelInfo.KillsMax => killsMax;
    /// <summary>
    /// Queried on every access, so it follows whatever scene _sceneManager reports as active at
    /// that moment.
    /// </summary>
    IReadOnlyList<string> ILevelInfo.LoreOnLevel => _loreMap.GetNodesOnLevel(_sceneManager.ActiveScene);

    /// <summary>
    /// Starts at 0 and grows by one per RegisterSecret call. Registering the same secret twice
    /// counts it twice.
    /// </summary>
    private int secretsMax = 0;
    
    public int SecretsMax => secretsMax;

    public List<MELDEVO_Trigger> allLevelTriggers => _allLevelTriggers;

    /// <summary>
    /// Contains is a linear scan by equality, so adding a trigger costs O(n) in the number already
    /// registered.
    /// </summary>
    public void AddTrigger(MELDEVO_Trigger trigger)
    {
        if (!allLevelTriggers.Contains(trigger))
        {
            allLevelTriggers.Add(trigger);
        }
    }

    public bool IsFinalLevel => thisLevelIsFinal;
    
    public int NewGameDifficulty { get; set; }

    /// <summary>
    /// Overwritten by each Awake, so with several instances in loaded scenes it holds the last one
    /// awakened.
    /// </summary>
    private static PPRHD_info_player_start _instance;
    public static PPRHD_info_player_start Instance => _instance;
    
    public bool spawnAtEditorTransform;
    public Vector3 customSpawnPosition;
    public Quaternion customSpawnRotation;

    public int levelNumber;
    public bool thisLevelIsFinal;
    /// <summary>
    /// Seconds of disabled gameplay input after spawning; only used when above 0 and the last
    /// loaded save tag is "start".
    /// </summary>
    public float DisablePlayerInputOnStartTime;

    [HeaderAttribute("PLAYER START FLAGS")]
    public Transform StartingPoint;
    public bool StartAllWeapons;
    [HideInInspector] public bool Pistol;
    [HideInInspector] public bool Pencil;
    [HideInInspector] public bool Shotgun;
    [HideInInspector] public bool PencilAddPowerBombs;
    [HideInInspector] public bool PencilAddPowerRHacker;
    public bool StartNoBloodPower;
    public bool StartOnFlashlight;
    public bool StartFlashlightOff;
    public bool StartNoFlashlight;

    private void Awake()
    {
        _instance = this;
    }
    
    /// <summary>
    /// With spawnAtEditorTransform set, the editor camera pose is written into the given transform,
    /// which modifies it. When null is passed, that is this object's own transform.
    /// </summary>
    public GameObject SpawnLevelRequirements(Transform spawnTransform = null)
    {
        if (spawnTransform == null)
        {
            spawnTransform = transform;
        }

        if (spawnAtEditorTransform)
        {
            _editorCameraData = EditorCameraData.Load();
            spawnTransform.position = _editorCameraData.Position;
            // Zeroing x and z of the quaternion leaves only y and w, so the spawn keeps roughly
            // the camera's heading without its pitch or roll.
            Quaternion newTransform = _editorCameraData.Rotation;
            newTransform.x = 0;
            newTransform.z = 0;
            spawnTransform.rotation = newTransform;
        }
        
        // The prefab always spawns with identity rotation, whatever the spawn rotation is. It is
        // placed in the hierarchy just after this object. The camera's forward comes from this
        // object's forward, which the editor rotation above has changed only when spawnTransform
        // was null.
        GameObject setup = Instantiate(req_setup2, spawnTransform.position, Quaternion.identity);
        setup.transform.SetSiblingIndex(transform.GetSiblingIndex()+1);
        PPRHD_player_camera.Instance.Forward = this.transform.forward;
        return setup;
    }

    public void RegisterSecret()
    {
        secretsMax++;
    }

    private void PlayerSpawned()
    {
        // While shader prewarming runs, none of the setup below is applied, and nothing in this
        // class calls PlayerSpawned again.
        if (IShadersPrewarmService.IsRunning)
        {
            return;
        }

        SetupCharacter();
        // Runs after SetupCharacter and gives back any missing pencil abilities when a pencil was
        // carried over, for example from a save.
        RestorePencilAbilities();
        if (StartAllWeapons)
        {
            _weapons.Get<PPRHD_WPN_Pencil>().UnlockDrawing(PPRHD_Pencil_mode.RealityHacker);
        }

        if (StartingPoint)
        {
            TeleportImguiMenu.TeleportToTransform(StartingPoint);
        }

        // The order decides conflicts. The lock is applied before the start attempt.
        // StartFlashlightOff is checked last, so with both On and Off set the flashlight is
        // stopped again if it had started.
        if (StartNoFlashlight)
        {
            _abilities.Lock(AbilityType.Flashlight);
        }
        if (StartOnFlashlight)
        {
            _abilities.Get(AbilityType.Flashlight).TryStartAbility();
        }

        if (StartFlashlightOff)
        {
            var flash = _abilities.Get(AbilityType.Flashlight);
            if (flash != null && flash.IsAbilityRunning)
            {
                flash.StopAbility();
            }
        }
        
        // A LastLoadedSaveTag of "start" marks a fresh start. Loading any other save skips the
        // music, the title and the input lock.
        if (musicToStart != Music.None&&GameGlobal.Instance.LastLoadedSaveTag=="start")
        {
            GameMusic.Instance.Play(musicToStart);
        }

        if (autoShowLevelTitle&&GameGlobal.Instance.LastLoadedSaveTag=="start")
        {
            LevelTitle.Instance.ShowTitle(false, LocalizationService.Localized(_sceneManager.ActiveSceneLocalizationKey));
        }
        
        // Stays null when this object has no Volume component.
        volumeProfile = GetComponent<Volume>()?.profile;
        
        if(DisablePlayerInputOnStartTime>0 && GameGlobal.Instance.LastLoadedSaveTag=="start")
            EnableDisablePlayerInputOnStart(DisablePlayerInputOnStartTime).Forget();
        
        mapManager.AddMapMarker(gameObject, transform.position, MapManager.MarkerType.StartLevel);

    }

    /// <summary>
    /// Applies the preset for the selected character. Hp1 caps health and armor at 1. Golden sets
    /// both coin types to 999999 and then calls GiveAllWeapons. The Speedrunner kit is given only
    /// while the character has no available weapons, so it is not granted again once any weapon is
    /// owned. Other character types change nothing.
    /// </summary>
    private void SetupCharacter()
    {
        switch (_gameProfile.CurrentCharacter)
        {
            case CharacterType.Hp1:
                PPRHD_player_locomotion_rb.Instance.Health.HealthAmountMax = 1;
                PPRHD_player_locomotion_rb.Instance.Health.SetHealth(1);
                PPRHD_player_locomotion_rb.Instance.Armor.SetMax(1);
                break;
            case CharacterType.Golden:
                _inventory.Get(PPRHD_ResourceType.gold_coins).Set(999999);
                _inventory.Get(PPRHD_ResourceType.coins).Set(999999);
                GiveAllWeapons();
                break;
            case CharacterType.Jeb:
                _abilities.Unlock(AbilityType.Heal);
                _inventory.Get(PPRHD_ResourceType.blood).Set(999999);
                StatExtensions.UpgradeStat(Characters.Stats.StatType.HealAbility_Healing_Perk);
                break;
            case CharacterType.Speedrunner:
                if (!Character.Current.Weapons.AvailableWeapons.Any())
                {
                    _weapons.PickUp(PPRHD_weapon_type.Pistol);
                    _weapons.PickUp(PPRHD_weapon_type.Pencil);
                    _inventory.Get(PPRHD_ResourceType.ammo_pistol).Set(999999);
                    StatExtensions.UpgradeStat(Characters.Stats.StatType.ObjectsPickup_Perk);
                    StatExtensions.UpgradeStat(Characters.Stats.StatType.ObjectsPickup_Perk);
                    StatExtensions.UpgradeStat(Characters.Stats.StatType.Weapon_Pistol_Fire2_Perk);
                    _abilities.Unlock(AbilityType.Pencil_Use);
                    _abilities.Unlock(AbilityType.Pencil_Bomb);
                    _abilities.Unlock(AbilityType.Pencil_Erase);
                }
                break;
            case CharacterType.Otherworlder:
                _abilities.Unlock(AbilityType.Heal);
                PPRHD_player_locomotion_rb.Instance.Health.SetHealth(PPRHD_player_locomotion_rb.Instance.Health.HealthAmountMax);
                PPRHD_player_inventory.Instance.SetResourceAmountMax(PPRHD_ResourceType.blood, PPRHD_Game.OverworlderMaxBlood);
                break;
            default:
                break;
                
        }
    }

    /// <summary>
    /// Each of the three pencil abilities is unlocked only if it is still locked, and only when the
    /// pencil weapon is owned.
    /// </summary>
    private void RestorePencilAbilities()
    {
        if(_weapons.HasWeapon(PPRHD_weapon_type.Pencil))
        {
            if (!_abilities.IsUnlocked(AbilityType.Pencil_Use))
                _abilities.Unlock(AbilityType.Pencil_Use);
            
            if (!_abilities.IsUnlocked(AbilityType.Pencil_Erase))
                _abilities.Unlock(AbilityType.Pencil_Erase);
            
            if (!_abilities.IsUnlocked(AbilityType.Pencil_Bomb))
                _abilities.Unlock(AbilityType.Pencil_Bomb);
        }
    }
    
    /// <summary>
    /// The two-frame delay plus 0.01 s lets other objects finish their own setup before
    /// PlayerSpawned runs. If OnDestroy cancels the token during the wait, the
    /// OperationCanceledException is caught and PlayerSpawned is skipped without error.
    /// </summary>
    private async void Start()
    {
        var heightFog = FindFirstObjectByType<HeightFogGlobal>();
        if (heightFog)
        {
            _heightFogGlobal = heightFog;
        }
                           
        if (_heightFogGlobal)
        {
            _heightFogGlobal.mainCamera = Camera.main;
        }

        try
        {
            // A new token source is made on each Start. OnDestroy cancels only the one stored
            // here.
            _startCancelation = new();
            await UniTask.DelayFrame(2, PlayerLoopTiming.Update, _startCancelation.Token);
            await UniTask.Delay(TimeSpan.FromSeconds(0.01f), false, PlayerLoopTiming.Update, _startCancelation.Token);
            PlayerSpawned();
        }
        catch (OperationCanceledException) {}
    }

    public Music musicToStart;
    public bool resetSteamAchievementsOnStart;

    private CancellationTokenSource _startCancelation;
    private EditorCameraData _editorCameraData;
    private VolumeProfile volumeProfile;
    private UnityEngine.Rendering.HighDefinition.LiftGammaGain gamma;

    /// <summary>
    /// Turns gameplay input off, waits the given seconds, then turns it back on. It does not use
    /// _startCancelation, so destroying this object does not stop the wait.
    /// </summary>
    private async UniTaskVoid EnableDisablePlayerInputOnStart(float time = 2f)
    {
        _input.GameplayEnabled = false;
        await UniTask.WaitForSeconds(time);
        _input.GameplayEnabled = true;
    }

    private void OnDestroy()
    {
        _startCancelation?.Cancel();
    }

    /// <summary>
    /// Goes through the weapon manager and inventory singletons instead of the injected interfaces.
    /// AddResourceAmount adds to the current amount, while SetupCharacter's Set replaces it. For
    /// Golden the coins stay at 999999, and the ammo, ink and blood listed here are added on top of
    /// what is already held.
    /// </summary>
    public void GiveAllWeapons()
    {
        PPRHD_player_weapon_manager weaponManager = PPRHD_player_weapon_manager.Instance;
        weaponManager.PickUp(PPRHD_weapon_type.Pencil);
        _abilities.Unlock(AbilityType.Pencil_Use);
        _abilities.Unlock(AbilityType.Pencil_Bomb);
        _abilities.Unlock(AbilityType.Pencil_Erase);
        _abilities.Unlock(AbilityType.Heal);
        
        weaponManager.PickUp(PPRHD_weapon_type.Shotgun);
        weaponManager.PickUp(PPRHD_weapon_type.MachineGun);
        weaponManager.PickUp(PPRHD_weapon_type.RailGun);
        weaponManager.PickUp(PPRHD_weapon_type.RocketLauncher);
        weaponManager.PickUp(PPRHD_weapon_type.Nuke);
        weaponManager.PickUp(PPRHD_weapon_type.Pistol);
        var inv = PPRHD_player_locomotion_rb.Instance.GetComponent<PPRHD_player_inventory>();
        inv.AddResourceAmount(PPRHD_ResourceType.ammo_machinegun, 9999999);
        inv.AddResourceAmount(PPRHD_ResourceType.ammo_pistol, 9999999);
        inv.AddResourceAmount(PPRHD_ResourceType.ammo_shotgun, 99999);
        inv.AddResourceAmount(PPRHD_ResourceType.ink, 999999);
        inv.AddResourceAmount(PPRHD_ResourceType.ammo_railgun, 999999);
        inv.AddResourceAmount(PPRHD_ResourceType.ammo_grenades, 999999);
        inv.AddResourceAmount(PPRHD_ResourceType.ammo_rockets, 999999);
        inv.AddResourceAmount(PPRHD_ResourceType.ammo_nuke, 999999);
        inv.AddResourceAmount(PPRHD_ResourceType.blood, 999999);
    }

    public void JebDonation()
    {
        // If Jeb is already unlocked, only a success notification is shown and no dialog opens.
        if (_gameProfile.IsCharacterUnlocked(CharacterType.Jeb))
        {
            _uiNotification.Show(LocalizationService.Localized("donate_succes"));
            return;
        }
        
        _dialogPopup
            .Open("donate_jeb")
            .AddYes(() =>
            {
                // The coin balance is checked when Yes is pressed, not when the dialog opens. For
                // example, 620 coins leaves 120, unlocks Jeb and grants the achievement, while 499
                // only shows the shortage message.
                if (_inventory.Get(PPRHD_ResourceType.coins).Amount >= 500)
                {
                    PPRHD_player_feedback.Instance.DrawMessageGameplay(LocalizationService.Localized("donate_succes"), true, true);
                    _inventory.Get(PPRHD_ResourceType.coins).Remove(500);
                    _gameProfile.UnlockCharacter(CharacterType.Jeb);
                    _steam.UnlockAchievement("char_jeb");
                }
                else
                {
                    PPRHD_player_feedback.Instance.DrawMessageGameplay(LocalizationService.Localized("not_enough_shop"), false, false);
                }
            })
            .AddNo(null);
    }
    
    [SLevelScript(Category = "Level")]
    public void ShowLevelTitle()
    {
        LevelTitle.Instance.ShowTitle(true, LocalizationService.Localized(_sceneManager.ActiveSceneLocalizationKey));
    }
    
    public void ShowLevelTitleNoSound()
    {
        LevelTitle.Instance.ShowTitle(true, LocalizationService.Localized(_sceneManager.ActiveSceneLocalizationKey), false);
    }
    
    /// <summary>
    /// Forwards the tag to the autosave; the default is an empty tag.
    /// </summary>
    public void SaveGame(string saveTag = "")
    {
        GameGlobal.Instance.AutoSave(saveTag);
    }

    /// <summary>
    /// Logs how many coin and gold-coin pickups FindObjectsByType returns in the loaded scenes; it
    /// changes nothing.
    /// </summary>
    public void CountCoins()
    {
        var pickups = (FindObjectsByType<PPRHD_ItemPickup>(FindObjectsSortMode.None));
        List<PPRHD_ItemPickup> coinPickups = pickups.Where(item => item.PprhdPickupType == PPRHD_ItemPickupType.coin).ToList();
        List<PPRHD_ItemPickup> goldCoinPickups = pickups.Where(item => item.PprhdPickupType == PPRHD_ItemPickupType.gold_coin).ToList();

        UnityEngine.Debug.Log($"Normal coins:{coinPickups.Count}");
        UnityEngine.Debug.Log($"Gold coins:{goldCoinPickups.Count}");
    }

    /// <summary>
    /// Behaves exactly like UnlockLoreNode; both pass true for the two flags.
    /// </summary>
    public void UnlockLoreNodeInstant(string LoreNodeId)
    {
        UnlockLoreNode(LoreNodeId);
    }

    public void UnlockLoreNode(string LoreNodeId)
    {
       PPRHD_Game.Instance.UnlockLore(LoreNodeId, true, true);
    }

    
    [SLevelScript("Stop Combo", Category = "Level")]
    public void ManualStopCombo()
    {
        PPRHD_ComboMeter.Instance.ManualStopCombo();
    }
    
}
