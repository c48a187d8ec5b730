/*
 * Keeps the player's owned weapon instances, tracks which one is equipped and which weapon types
 * are set to double-barrel, and writes all of this into game progress and reads it back. Each
 * frame Update reads input. When unlocked it passes fire input to the equipped weapon and handles
 * hotkeys, next and previous keys, the previous-used key and the radial wheel; then it refreshes
 * the crosshair and weapon-info HUD. PickUp creates a hidden instance from a prefab under the
 * first-person locator and equips it unless loading or locked. While locked, the equipped weapon
 * is hidden and stored in _lastHiddenWeaponForLock; Select only retargets that stored weapon, and
 * ShowWeaponAndUnlockWeaponUse equips whatever is stored. Loading runs when level initialization
 * reaches StartingLevel, and saving runs on progress saves and after every pickup, removal and
 * throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Characters;
using Characters.Stats;
using Controls;
using Features;
using Gameplay;
using Lore;
using DALDELOR.Scripts.ToolsEngine;
using Progress;
using Sigtrap.Relays;
using StateMachine;
using StateMachine.States;
using UI;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityTimer;
using Zenject;
using Object = UnityEngine.Object;

public class PPRHD_player_weapon_manager : Singleton<PPRHD_player_weapon_manager>, IWeapons {

	[Inject] private IGameProgress _gameProgress;
	[Inject] private IInput _input;
	[Inject] private IGameProfile _gameProfile;
	[Inject] private RadialMenu _radialMenu;
	[Inject] private IFeaturesAvailabilityService _featuresAvailabilityService;
	[Inject] private IGameStateMachine _gameStateMachine;
	/// <summary>
	/// Prefab catalog for every weapon type; PickUp instantiates from it, and GetConfig,
	/// GetWeaponSlot and AllPossibleWeapons read it without touching owned instances.
	/// </summary>
	[Inject] private List<PPRHD_WPN_Base> _weaponsPrefabs;
	[Inject] private IMapManager _mapManager;
	[Inject] private ILoreService _lore;

	public PPRHD_WPN_Base EquippedWeapon {
		get => _currentWeapon.Value;
		private set => _currentWeapon.Value = value;
	}

	/// <summary>
	/// Reactive backing store for EquippedWeapon, so every equip and unequip is pushed to
	/// subscribers of this property.
	/// </summary>
	[SerializeField] private ReactiveProperty<PPRHD_WPN_Base> _currentWeapon;
	/// <summary>
	/// Owned instances. PickUp re-sorts this list by descending slot number after each add;
	/// SwitchWeapon's index stepping and ThrowWeapon's choice of the last entry both rely on that
	/// order.
	/// </summary>
	[SerializeField] private List<PPRHD_WPN_Base> _availableWeapons;
	/// <summary>
	/// Weapon types the player has switched to double-barrel; ApplyDoubleBarrel copies membership
	/// onto instances, and ToggleDoubleBarrel keeps it in step with each toggle.
	/// </summary>
	private readonly HashSet<PPRHD_weapon_type> _doubleBarrelWeapons = new();
	public PPRHD_weapon_type EquippedWeaponType => EquippedWeapon?.myWeaponType ?? PPRHD_weapon_type.None;

	/// <summary>
	/// Exposes owned types in ascending slot order, the reverse of the internal list order.
	/// </summary>
	public IEnumerable<PPRHD_weapon_type> AvailableWeapons =>
		_availableWeapons.OrderBy(w => w.slotNumber).Select(w => w.myWeaponType);

	public IEnumerable<PPRHD_weapon_type> AllPossibleWeapons =>
		_weaponsPrefabs.OrderBy(w => w.slotNumber).Select(w => w.myWeaponType);

	public bool IsEquippedHeavyWeapon => EquippedWeapon != null && EquippedWeapon.WeaponIsHeavy;

	public Relay OnWeaponPickedUp { get; } = new Relay();
	public bool PlayerRHActivated = false;
	public bool IsWeaponLocked => _lockWeaponSwitchAndUse;
	/// <summary>
	/// Incremented on every HideWeaponAndLockWeaponUse call, so a caller can compare values to tell
	/// whether a newer lock has started since it last looked.
	/// </summary>
	public int LockVersion { get; private set; }

	/// <summary>
	/// Null when unlocked; while locked, returns the weapon that unlocking will equip, which
	/// buffered switch input may have changed from the one originally hidden.
	/// </summary>
	public PPRHD_WPN_Base WeaponShownOnUnlock {
		get {
			if (!_lockWeaponSwitchAndUse) {
				return null;
			}

			return _lastHiddenWeaponForLock;
		}
	}

	public bool EmoteHeld { get; private set; }

	public bool FireHeld { get; private set; }

	private PPRHD_WPN_Base _lastHiddenWeaponForLock = null;
	private bool _lockWeaponSwitchAndUse = false;
	/// <summary>
	/// When true, switch input is still read during a lock, but it only retargets the stored
	/// weapon; the next flag records that such a retarget or toggle happened, so unlocking forces
	/// the equip sound.
	/// </summary>
	private bool _bufferSwitchWhileLocked = false;
	private bool _switchBufferedWhileLocked = false;
	/// <summary>
	/// Throttles mouse-wheel switching; cleared by a 0.12 s timer in SwitchWeapon.
	/// </summary>
	private bool _switchingOnCooldown = false;
	/// <summary>
	/// Weapon held before the current one, used by the previous-used key; UnEquipCurrentWeapon
	/// overwrites it, so re-equip paths that unequip the same weapon save and restore it.
	/// </summary>
	private PPRHD_WPN_Base _lastWeapon = null;
	/// <summary>
	/// Stays false until OnLoad or RemoveAllRuntimeWeapons fills the double-barrel set; until then
	/// OnSave writes back the stored akimbo list instead of the still-empty set.
	/// </summary>
	private bool _doubleBarrelLoaded = false;

	/// <summary>
	/// Both subscriptions are tied to this component's lifetime by AddTo.
	/// </summary>
	protected override void Construct() {
	    base.Construct();
		_gameProgress.SubscribeOnSave(OnSave).AddTo(this);
		_gameStateMachine.InitializationSubState
			.Where(s => s == LevelInitializationSubState.StartingLevel)
			.Subscribe(_ => OnLoad())
			.AddTo(this);
	}
	
	/// <summary>
	/// Pencil modes come out null when no pencil is owned; akimbo types are kept only if
	/// IsAkimboUnlocked holds for them.
	/// </summary>
	void OnSave() {
		var equipped = this.EquippedWeaponType;
		var heroWeapons = _availableWeapons.Select(w => w.myWeaponType);
		var unlockedPencilModes = Get<PPRHD_WPN_Pencil>()?.AvialableDrawings.Select(d => d.myDrawingMode);
		var akimbos = _doubleBarrelLoaded ? _doubleBarrelWeapons.Where(w => w.IsAkimboUnlocked()) : _gameProgress.GetData<IWeapons.Serialized>()?.DoubleBarrelWeapons;
		var serializedData = new IWeapons.Serialized(equipped, heroWeapons, unlockedPencilModes, akimbos);
		_gameProgress.SetData(serializedData);
	}
	
	void OnLoad() {
		// The double-barrel set is filled and flagged as loaded before any PickUp, because every
		// new pickup calls OnSave, and that save must already see the loaded set.
		var save = _gameProgress.GetData<IWeapons.Serialized>();
		
		_doubleBarrelWeapons.Clear();
		_doubleBarrelWeapons.UnionWith(save.DoubleBarrelWeapons);
		_doubleBarrelLoaded = true;
		foreach (var weapon in save.AvailableWeapons) {
			PickUp(weapon, true);
		}
		
		// PickUp applies double-barrel only to newly created instances; this pass also covers
		// weapons that were already owned and were returned early.
		foreach (var weapon in _availableWeapons) {
			ApplyDoubleBarrel(weapon);
		}

		// Fallback order is the saved type, then the pistol if owned (equipped with sound, since
		// fromSave stays false), then the first list entry, which after PickUp's sort has the
		// highest slot number.
		var equipped = save.EquippedWeapon;
		if (equipped != PPRHD_weapon_type.None) {
			Equip(equipped, fromSave: true);
		}
		else if (_availableWeapons.Count > 0) {
			if (_availableWeapons.Any(x => x.myWeaponType == PPRHD_weapon_type.Pistol)) {
				Equip(PPRHD_weapon_type.Pistol);
			}
			else {
				Equip(_availableWeapons.FirstOrDefault(), fromSave: true);
			}
		}

		foreach (var unlockedDrawingMode in save.UnlockedPencilModes) {
			Get<PPRHD_WPN_Pencil>()?.UnlockDrawing(unlockedDrawingMode);
		}
	}
	
	/// <summary>
	/// Returns the first owned weapon of type T, or null when none is owned.
	/// </summary>
	public T Get<T>() where T : PPRHD_WPN_Base {
		return _availableWeapons.OfType<T>().FirstOrDefault();
	}

	void Update() {
		// Emote is suppressed while locked or while the wheel is open; FireHeld reads the raw keys
		// even while locked.
		EmoteHeld = !_lockWeaponSwitchAndUse && !_radialMenu.IsOpened && _input.GetKey(GameKey.Emote);
		FireHeld = _input.GetKey(GameKey.FirePrimary) || _input.GetKey(GameKey.FireSecondary);

		// With buffering on, a lock still allows switch input, which Select turns into a change of
		// the stored weapon only.
		if (!_lockWeaponSwitchAndUse) {
			UpdateInput();
		} else if (_bufferSwitchWhileLocked) {
			UpdateWeaponSwitchInput();
		}

		if (EquippedWeapon != null) {
			if (EquippedWeapon.hasCrossHair) {
				if (Singleton<MELDEVO_UI_Crosshair>.Instance != null) {
					Singleton<MELDEVO_UI_Crosshair>.Instance.ShowCrossHair(true);
					Singleton<MELDEVO_UI_Crosshair>.Instance.UpdateCrossHairSize(
						EquippedWeapon.crossHairDistance);

					// Drives crosshair colour: true when the inventory holds this ammo type or
					// ammo is infinite; the pencil also counts as ready when its current drawing
					// has a positive ink cost, and the pistol when its magazine still has rounds.
					bool Avail = Singleton<PPRHD_player_inventory>.Instance.GetResourceAmount(EquippedWeapon.myAmmoType) > 0f ||
					             EquippedWeapon.infiniteAmmo;
					if (EquippedWeapon.myWeaponType == PPRHD_weapon_type.Pencil &&
					    Get<PPRHD_WPN_Pencil>().currentDrawing.ink_cost > 0) {
						Avail = true;
					}

					if (EquippedWeapon.myWeaponType == PPRHD_weapon_type.Pistol &&
						((PPRHD_WPN_Shootable) EquippedWeapon).HasAmmoInMagazine) {
						Avail = true;
					}

					Singleton<MELDEVO_UI_Crosshair>.Instance.UpdateCrossHaisColor(Avail);
				}
			}
			else {
				if (Singleton<MELDEVO_UI_Crosshair>.Instance != null) {
					Singleton<MELDEVO_UI_Crosshair>.Instance.ShowCrossHair(false);
				}
			}

			if (Singleton<PPRHD_UI_WeaponInfo>.Instance != null &&
			    EquippedWeapon.myWeaponType != PPRHD_weapon_type.Pencil) {
				Singleton<PPRHD_UI_WeaponInfo>.Instance.ShowWeaponInfo(true);
			}
			else if (Singleton<PPRHD_UI_WeaponInfo>.Instance != null) {
				Singleton<PPRHD_UI_WeaponInfo>.Instance.ShowWeaponInfo(false);
			}

			var pencilStackAmount = 0;
			var pencilStackMaxAmount = 0;

			// Amounts are cast to int, so fractional resource values are truncated for display;
			// infinite-ammo weapons send -1 for both counts instead.
			pencilStackAmount = (int) Singleton<PPRHD_player_inventory>.Instance
				.GetResourceAmount(EquippedWeapon.myAmmoType);
			pencilStackMaxAmount = (int) Singleton<PPRHD_player_inventory>.Instance
				.GetMaxResourceAmount(EquippedWeapon.myAmmoType);

			if (Singleton<PPRHD_UI_WeaponInfo>.Instance != null) {
				if (!EquippedWeapon.infiniteAmmo) {
					Singleton<PPRHD_UI_WeaponInfo>.Instance.UpdateInfo(EquippedWeapon.name,
						pencilStackAmount,
						pencilStackMaxAmount,
						EquippedWeapon.myAmmoType);
				}
				else {
					Singleton<PPRHD_UI_WeaponInfo>.Instance.UpdateInfo(EquippedWeapon.name, -1, -1,
						EquippedWeapon.myAmmoType);
				}
			}
		}
		else {
			if (Singleton<MELDEVO_UI_Crosshair>.Instance != null) {
				Singleton<MELDEVO_UI_Crosshair>.Instance.ShowCrossHair(false);
			}

			if (Singleton<PPRHD_UI_WeaponInfo>.Instance != null) {
				Singleton<PPRHD_UI_WeaponInfo>.Instance.ShowWeaponInfo(false);
			}
		}
	}
	
	public PPRHD_WPN_Base Get(PPRHD_weapon_type weaponType) => 
		_availableWeapons.Find(w => w.myWeaponType == weaponType);

	public PPRHD_WPN_Base GetConfig(PPRHD_weapon_type weaponType) =>
		_weaponsPrefabs.Find(w => w.myWeaponType == weaponType);

	/// <summary>
	/// Set by a click that closed the radial menu or by BlockFireUntilRelease; while set, the
	/// weapon gets ResetInput instead of UpdateInput, and UpdateInput clears it only once both fire
	/// keys are up.
	/// </summary>
	private bool _blockFireUntilRelease;
	/// <summary>
	/// Set when a wheel click made a selection, and keeps the wheel from reopening until the wheel
	/// key is released.
	/// </summary>
	private bool _blockWheelUntilRelease;

	public void BlockFireUntilRelease() {
		_blockFireUntilRelease = true;
	}
	
	void UpdateInput() {
		// Radial selection should behave like a modal UI:
		// when wheel is open, clicking anywhere outside wheel selects/closes and consumes click.
		if (_radialMenu.IsOpened &&
		    (_input.GetKeyDown(GameKey.FirePrimary) || _input.GetKeyDown(GameKey.FireSecondary))) {
			_blockFireUntilRelease = true;
			if (_radialMenu.TrySelectAndClose()) {
				_blockWheelUntilRelease = true;
			}
		}
		
		// A key that went down this frame still reads as held, so a block set just above can't
		// clear in the same frame.
		if (_blockFireUntilRelease &&
		    !_input.GetKey(GameKey.FirePrimary) &&
		    !_input.GetKey(GameKey.FireSecondary)) {
			_blockFireUntilRelease = false;
		}

		if (EquippedWeapon != null) {
			if (_radialMenu.IsOpened || _blockFireUntilRelease) {
				EquippedWeapon.ResetInput();
			}
			else {
				EquippedWeapon.UpdateInput();
			}
		}

		UpdateWeaponSwitchInput();
	}

	void UpdateWeaponSwitchInput() {
		// The first matching weapon or drawing hotkey wins and ends the method. Pressing the
		// selected weapon's own hotkey toggles double-barrel instead, if the weapon supports it.
		foreach (var weapon in _availableWeapons) {
			if (_input.GetKeyDown(weapon.HotKey)) {
				if (weapon != SelectedWeapon) {
					Select(weapon);
					return;
				}

				if (weapon.SupportsDoubleBarrel) {
					ToggleDoubleBarrel(weapon);
					return;
				}
			}

			if (weapon is PPRHD_WPN_Pencil pencil) {
				foreach (var drawing in pencil.AvialableDrawings) {
					if (_input.GetKeyDown(drawing.HotKey)) {
						if (!(SelectedWeapon is PPRHD_WPN_Pencil)) {
							Select(pencil);
						}

						if (drawing != pencil.currentDrawing) {
							pencil.SelectDrawing(drawing.myDrawingMode);
						}

						return;
					}
				}
			}
		}

		// These steps do not return early, so if several fire in one frame, the last Select call
		// decides the result.
		UpdateSwitchWeaponKey(GameKey.PrevWeapon, false);
		UpdateSwitchWeaponKey(GameKey.NextWeapon, true);
		UpdatePreviousWeaponInput();
		foreach (var w in _availableWeapons) {
			if (_input.GetKeyDown($"Equip{w.myWeaponType}")) {
				Select(w);
			}
		}
	}

	/// <summary>
	/// While locked, the stored weapon stands in as the selection, so cycling and hotkeys compare
	/// against it rather than against the empty hands.
	/// </summary>
	private PPRHD_WPN_Base SelectedWeapon => _lockWeaponSwitchAndUse ? _lastHiddenWeaponForLock : EquippedWeapon;
	private void Select(PPRHD_WPN_Base weapon) {
		if (!_lockWeaponSwitchAndUse) {
			Equip(weapon, fromSave: false);
		}
		else {
			if (weapon == null || weapon == _lastHiddenWeaponForLock) {
				return;
			}
			
			// The previously stored weapon becomes the previous-used weapon, so the previous-used
			// key can swap back while still locked.
			if (_lastHiddenWeaponForLock != null) {
				_lastWeapon = _lastHiddenWeaponForLock;
			}
			
			_lastHiddenWeaponForLock = weapon;
			_switchBufferedWhileLocked = true;
		}
	}

	public void ToggleDoubleBarrel(PPRHD_weapon_type weaponType) {
		var weapon = Get(weaponType);
		if (weapon != null) {
			ToggleDoubleBarrel(weapon);
		}
	}
	
	/// <summary>
	/// Does nothing for weapons without double-barrel support, or while the AkimboAll buff is
	/// active.
	/// </summary>
	void ToggleDoubleBarrel(PPRHD_WPN_Base weapon) {
		if (!weapon.SupportsDoubleBarrel || PlayerBuffs.AkimboAll) {
			return;
		}
		weapon.SetDoubleBarrel(!weapon.DoubleBarrelOn.Value);
		if (weapon.DoubleBarrelOn.Value) {
			_doubleBarrelWeapons.Add(weapon.myWeaponType);
		}
		else {
			_doubleBarrelWeapons.Remove(weapon.myWeaponType);
		}

		// Equip returns early for the same weapon, so the weapon is unequipped first; _lastWeapon
		// is kept because UnEquipCurrentWeapon would otherwise set it to this same weapon.
		if (weapon == EquippedWeapon) {
			var lastWeapon = _lastWeapon;
			UnEquipCurrentWeapon();
			_lastWeapon = lastWeapon;
			Equip(weapon, fromSave: false);
		}
		else if (_lockWeaponSwitchAndUse && weapon == _lastHiddenWeaponForLock) {
			_switchBufferedWhileLocked = true;
		}
	}

	/// <summary>
	/// Re-equips only when unlocked and the wanted double-barrel state differs from the one in
	/// hand, using the same save-and-restore of _lastWeapon as ToggleDoubleBarrel.
	/// </summary>
	public void RefreshDoubleBarrelInHands() {
		var weapon = EquippedWeapon;
		if (_lockWeaponSwitchAndUse || weapon == null || weapon.WantsDoubleBarrel == weapon.IsDoubleBarrel) {
			return;
		}

		var lastWeapon = _lastWeapon;
		UnEquipCurrentWeapon();
		_lastWeapon = lastWeapon;
		Equip(weapon, fromSave: false);
	}
	
	private void ApplyDoubleBarrel(PPRHD_WPN_Base weapon) =>
		weapon.SetDoubleBarrel(_doubleBarrelWeapons.Contains(weapon.myWeaponType));

	private void UpdatePreviousWeaponInput() {
		// Unity's bool conversion means a destroyed previous weapon counts as absent; this key
		// also works while locked, where Select only retargets.
		if (_input.GetKeyDown(GameKey.PrevUsedWeapon) && _lastWeapon) {
			Select(_lastWeapon);
		}
		
		if (_lockWeaponSwitchAndUse) {
			return;
		}

		if (!_featuresAvailabilityService.IsAvailable(FeatureType.RadialMenu)) {
			return;
		}

		if (_blockWheelUntilRelease && !_input.GetKey(GameKey.WeaponWheel)) {
			_blockWheelUntilRelease = false;
		}

		// The wheel stays open only while its key is held, the map is closed and no release is
		// pending; any other case closes it.
		if (_input.GetKey(GameKey.WeaponWheel) && !_mapManager.IsMapOpened.Value && !_blockWheelUntilRelease) {
			if (!_radialMenu.IsOpened) {
				_radialMenu.Open();
			}
		}
		else {
			if (_radialMenu.IsOpened) {
				_radialMenu.Close();
			}
		}
	}


	/// <summary>
	/// Releases any grabbed object first; then the weapon is equipped unless a lock is active.
	/// </summary>
	public PPRHD_WPN_Base PickUp(PPRHD_weapon_type weaponType) {
		if (Singleton<PPRHD_GrabIt>.Instance && Singleton<PPRHD_GrabIt>.Instance.IsGrabbing)
			Singleton<PPRHD_GrabIt>.Instance.Reset(true);
		return PickUp(weaponType, false);
	}

	public void RemoveAllRuntimeWeapons() {
		if (Singleton<PPRHD_GrabIt>.Instance && Singleton<PPRHD_GrabIt>.Instance.IsGrabbing)
			Singleton<PPRHD_GrabIt>.Instance.Reset(true);

		// Iterates a copy of the list; after the clear, the double-barrel set is marked loaded, so
		// the following save writes an empty loadout and an empty akimbo list.
		foreach (var weapon in _availableWeapons.ToList()) {
			if (weapon != null) {
				Object.Destroy(weapon.gameObject);
			}
		}

		_availableWeapons.Clear();
		EquippedWeapon = null;
		_lastHiddenWeaponForLock = null;
		_lastWeapon = null;
		_doubleBarrelWeapons.Clear();
		_doubleBarrelLoaded = true;
		OnSave();
	}

	public int GetWeaponSlot(PPRHD_weapon_type weaponType) {
		// Find returns null for a type missing from the catalog, so the slotNumber read then
		// throws.
		return _weaponsPrefabs.Find(w => w.myWeaponType == weaponType).slotNumber;
	}

	private PPRHD_WPN_Base PickUp(PPRHD_weapon_type weaponType, bool fromSave) {
		var prefab = _weaponsPrefabs.FirstOrDefault(r => r.myWeaponType == weaponType);

		if (prefab == null) {
			Debug.Log($"There is no weapon prefab of type {weaponType}");
			return null;
		}

		// A duplicate pickup returns the owned instance with no save, event or lore unlock.
		var existingWeapon = _availableWeapons.FirstOrDefault(w => w.myWeaponType == prefab.myWeaponType);
		if (existingWeapon != null) {
			return existingWeapon;
		}

		var weapon = Instantiate(prefab, Vector3.zero, Quaternion.identity);
		_availableWeapons.Add(weapon);
		_availableWeapons = _availableWeapons.OrderByDescending(x => x.slotNumber).ToList();

		// The instance starts kinematic, parented at the first-person locator's origin and
		// inactive; only Equip activates it.
		weapon.GetComponent<Rigidbody>().isKinematic = true;
		weapon.transform.parent = Singleton<PPRHD_player_camera>.Instance.locatorFirstPersonItem;
		weapon.transform.localPosition = Vector3.zero;
		weapon.transform.localRotation = Quaternion.identity;
		weapon.gameObject.SetActive(false);

		ApplyDoubleBarrel(weapon);
		// When loading or locked it isn't equipped, and it becomes the stored weapon only if none
		// is stored yet.
		if (!_lockWeaponSwitchAndUse && !fromSave) {
			Equip(weapon, false);
		}
		else if (_lastHiddenWeaponForLock == null) {
			_lastHiddenWeaponForLock = weapon;
		}

		if (weapon is PPRHD_WPN_Pencil pencil) {
			var unlockedDrawingModes = _gameProgress.GetData<IWeapons.Serialized>().UnlockedPencilModes;
			foreach (var unlockedDrawingMode in unlockedDrawingModes) {
				pencil.UnlockDrawing(unlockedDrawingMode);
			}
		}

		// Saved before dispatching the event, so listeners read progress that already includes the
		// new weapon.
		OnSave();

		OnWeaponPickedUp?.Dispatch();

		switch (weaponType) {
			case PPRHD_weapon_type.Pistol:
				Singleton<PPRHD_Game>.Instance.UnlockLore("lore_node_pistol", false, false);
				break;
			case PPRHD_weapon_type.Shotgun:
				Singleton<PPRHD_Game>.Instance.UnlockLore("lore_node_shotgun", false, false);
				break;
			case PPRHD_weapon_type.MachineGun:
				Singleton<PPRHD_Game>.Instance.UnlockLore("lore_node_machinegun", false, false);
				break;
			case PPRHD_weapon_type.RailGun:
				Singleton<PPRHD_Game>.Instance.UnlockLore("lore_node_railgun", false, false);
				break;
			case PPRHD_weapon_type.RocketLauncher:
				Singleton<PPRHD_Game>.Instance.UnlockLore("lore_node_minirocket_launcher", false, false);
				break;
			case PPRHD_weapon_type.Nuke:
				Singleton<PPRHD_Game>.Instance.UnlockLore("lore_node_nuke", false, false);
				break;
			case PPRHD_weapon_type.Pencil:
				Singleton<PPRHD_Game>.Instance.UnlockLore("lore_node_pencil_808_gameplay", false, false);
				Singleton<PPRHD_Game>.Instance.UnlockLore("lore_node_pencil_808_gameplay_bombs", false, false);
				Singleton<PPRHD_Game>.Instance.UnlockLore("lore_node_pencil_808_eraser", false, false);
				break;
		}
		
		return weapon;
	}

	private void UpdateSwitchWeaponKey(GameKey key, bool next) {
		if (_input.GetKeyDown(key)) {
			SwitchWeapon(next, _input.IsKeyFromMouseWheel(key));
		}
	}

	/// <summary>
	/// The cooldown applies only to mouse-wheel switching with more than one weapon owned; with no
	/// selection, the weapon with the lowest slot number is chosen.
	/// </summary>
	void SwitchWeapon(bool next, bool fromWheel) {
		if (_switchingOnCooldown || _availableWeapons.Count == 0) {
			return;
		}

		if (fromWheel && _availableWeapons.Count > 1) {
			_switchingOnCooldown = true;
			Timer.Register(0.12f, () => _switchingOnCooldown = false);
		}


		if (SelectedWeapon == null) {
			var minSlotNumber = _availableWeapons.Min(w => w.slotNumber);
			Select(_availableWeapons.Find(w => w.slotNumber == minSlotNumber));
			return;
		}

		var selectedWeapon = _availableWeapons.IndexOf(SelectedWeapon);

		// Indices wrap at both ends. Example: with slots [3,2,1] and the selection at index 2
		// (slot 1), next gives index 0 (slot 3), and previous from index 0 gives index 2.
		var selectIndex = next
			? selectedWeapon == _availableWeapons.Count - 1 ? 0 : selectedWeapon + (next ? 1 : -1)
			: selectedWeapon == 0
				? _availableWeapons.Count - 1
				: selectedWeapon + (next ? 1 : -1);

		Select(_availableWeapons[selectIndex]);
	}

	/// <summary>
	/// An unowned type resolves to null, which Equip logs as an error and ignores.
	/// </summary>
	public void Equip(PPRHD_weapon_type weaponType, bool fromSave = false) {
		var weapon = _availableWeapons.Find(w => w.myWeaponType == weaponType);

		Equip(weapon, fromSave);
	}

	void Equip(PPRHD_WPN_Base weapon, bool fromSave = false, bool EquipSound = true) {
		if (weapon == null) {
			Debug.LogError($"Can't equip null weapon");
			return;
		}

		// Re-equipping the current weapon does nothing, so no sound plays and _lastWeapon is left
		// unchanged.
		if (EquippedWeapon == weapon)
			return;

		UnEquipCurrentWeapon();

		if (!(weapon is PPRHD_WPN_Pencil)) {
			var camera = Singleton<PPRHD_player_camera>.Instance;
			if (camera) {
				camera.ResetViewmodelTurn();
			}
		}

		// OnEquiped fires before EquippedWeapon is set, so its listeners still see EquippedWeapon
		// as null.
		weapon.gameObject.SetActive(true);
		weapon.OnEquiped?.Dispatch();

		EquippedWeapon = weapon;

		// Loading snaps the weapon into position silently; otherwise the sound depends on
		// EquipSound.
		if (fromSave) {
			weapon.ManualForceFpsPosition();
		}
		else if (EquipSound) {
			weapon.PlayEquipSound();
		}
	}

	private void UnEquipCurrentWeapon() {
		if (EquippedWeapon == null) return;
		_lastWeapon = EquippedWeapon;

		// && binds tighter than ||, so this covers Speedrunner always and Survival only when the
		// QuickSwap stat level is above zero.
		if (_gameProfile.CurrentCharacter == CharacterType.Speedrunner ||
		    _gameProfile.CurrentCharacter == CharacterType.Survival &&
		    StatType.Survival_QuickSwap.Level() > 0) {
			EquippedWeapon.CustomSetFiredFalse();
		}

		EquippedWeapon.gameObject.SetActive(false);
		EquippedWeapon.OnHidden?.Dispatch();
		EquippedWeapon = null;
	}

	/// <summary>
	/// Launches the weapon at the aim point on static geometry within 100 units, or at the point
	/// 100 units ahead. It skips UnEquipCurrentWeapon, so the thrown instance stays active,
	/// OnHidden isn't sent and _lastWeapon is unchanged; the last list entry is equipped after 0.1
	/// s.
	/// </summary>
	public void ThrowWeapon() {
		if (EquippedWeapon == null) return;

		EquippedWeapon.transform.parent = null;

		var weaponRgbd = EquippedWeapon.GetComponent<Rigidbody>();
		weaponRgbd.isKinematic = false;
		weaponRgbd.linearVelocity = Singleton<PPRHD_player_locomotion_rb>.Instance.rb.linearVelocity;
		weaponRgbd.maxAngularVelocity = 15;

		Ray ray = new Ray(Singleton<PPRHD_player_camera>.Instance.transform.position,
			Singleton<PPRHD_player_camera>.Instance.transform.forward);
		RaycastHit aimHit = new RaycastHit();
		if (Physics.Raycast(ray, out aimHit, 100,
			Singleton<PPRHD_raycasting_tools>.Instance.CheckOnlyStaticGeometry))
			Singleton<PPRHD_raycasting_tools>.Instance.DrawRayCastGizmo(ray.origin, aimHit.point, Color.white,
				5);
		else
			aimHit.point = ray.GetPoint(100);

		Vector3 direction = aimHit.point - EquippedWeapon.transform.position;
		direction = direction.normalized;
		weaponRgbd.AddForce(direction * 30, ForceMode.VelocityChange);
		weaponRgbd.AddTorque(Singleton<PPRHD_player_camera>.Instance.transform.right * 500,
			ForceMode.VelocityChange);
		_availableWeapons.Remove(EquippedWeapon);
		EquippedWeapon = null;

		if (_availableWeapons.Count > 0) {
			Timer.Register(0.1f,
				() => { Equip(_availableWeapons[_availableWeapons.Count - 1], false, EquipSound: true); });
		}

		OnSave();
	}

	/// <summary>
	/// Skips the equipped weapon, the pencil and the nuke, then tries lower slots before higher
	/// ones in ascending order, and falls back to the pencil. Example: equipped slot 3 and owned
	/// slots 1 (empty), 2 and 4 (both stocked) picks slot 2. An equipped weapon is required once
	/// any candidate remains.
	/// </summary>
	public void TryToFindAndEquipWeaponWithAmmo() {
		var allWeapons = new List<PPRHD_WPN_Base>(_availableWeapons);

		allWeapons = allWeapons.OrderBy(x => x.slotNumber).ToList();

		allWeapons.Remove(EquippedWeapon);

		var pencilWeapon = allWeapons.FirstOrDefault(x => x.myWeaponType == PPRHD_weapon_type.Pencil);
		var nukeWeapon = allWeapons.FirstOrDefault(x => x.myWeaponType == PPRHD_weapon_type.Nuke);
		if (pencilWeapon != null) {
			allWeapons.Remove(pencilWeapon);
		}

		if (nukeWeapon != null) {
			allWeapons.Remove(nukeWeapon);
		}

		//First we want to check is there any lower slot weapon have ammo, cause reverse logic we can met weapon with 0 ammo
		foreach (var weapon in allWeapons) {
			if (weapon.slotNumber < EquippedWeapon.slotNumber &&
			    Singleton<PPRHD_player_inventory>.Instance.GetResourceAmount(weapon.myAmmoType) > 0f) {
				Equip(weapon);
				return;
			}
		}

		//if there is no, try with higher
		foreach (var weapon in allWeapons) {
			if (weapon.slotNumber > EquippedWeapon.slotNumber &&
			    Singleton<PPRHD_player_inventory>.Instance.GetResourceAmount(weapon.myAmmoType) > 0f) {
				Equip(weapon);
				return;
			}
		}

		if (pencilWeapon) {
			Equip(pencilWeapon);
		}
	}

	/// <summary>
	/// If nothing is equipped, the stored weapon is left as it was, so a second lock keeps the
	/// first hidden weapon.
	/// </summary>
	public void HideWeaponAndLockWeaponUse(bool bufferSwitchInput = false) {
		_lockWeaponSwitchAndUse = true;
		_bufferSwitchWhileLocked = bufferSwitchInput;
		LockVersion++;
		if (EquippedWeapon != null) {
			_lastHiddenWeaponForLock = EquippedWeapon;
			var lastWeapon = _lastWeapon;
			UnEquipCurrentWeapon();
			_lastWeapon = lastWeapon;
		}
	}

	public void ShowWeaponAndUnlockWeaponUse(bool equipSound = true) {
		_lockWeaponSwitchAndUse = false;
		_bufferSwitchWhileLocked = false;
		if (_lastHiddenWeaponForLock != null) {
			// The sound is forced when a buffered switch changed the stored weapon, even if the
			// caller asked for silence.
			Equip(_lastHiddenWeaponForLock, false, equipSound || _switchBufferedWhileLocked);
			_lastHiddenWeaponForLock = null;
		}

		_switchBufferedWhileLocked = false;
	}

	/// <summary>
	/// Hiding through this path never buffers switch input, and showing always uses the default
	/// equip sound.
	/// </summary>
	public void SwitchWeaponState(bool isShown) {
		if (isShown) {
			ShowWeaponAndUnlockWeaponUse();
		}
		else {
			HideWeaponAndLockWeaponUse();
		}
	}

	public bool HasWeapon(PPRHD_weapon_type weaponType) {
		return _availableWeapons.Any(x => x.myWeaponType == weaponType);
	}

	public float WeaponAmmoStatus(PPRHD_weapon_type weaponType) {
		// The type must be owned, because Get returns null otherwise; a maximum of zero makes the
		// float division give infinity or NaN.
		var cur = Singleton<PPRHD_player_inventory>.Instance.GetResourceAmount(Get(weaponType).myAmmoType);
		var max = Singleton<PPRHD_player_inventory>.Instance
			.GetMaxResourceAmount(Get(weaponType).myAmmoType);
		return cur / max;
	}
}
