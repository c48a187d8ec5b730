/*
 * Shared base for player abilities. Each instance reads input every frame, keeps a pool of charges
 * that a cooldown refills, and runs a start/stop lifecycle that subclasses extend through virtual
 * hooks. Update sets the order each frame: refill charges, read input, run OnUpdate while active,
 * then UnityUpdate. Starting spends a charge, may hide the weapon and may arm a stop timer.
 * Stopping cancels the timer, fires OnAbilityEnded and hides the first-person object again. Unlock
 * state and charge counts are reactive properties, saved and restored through the nested
 * Serialized record.
 */
using Characters;
using Characters.Stats;
using Configs;
using Controls;
using DG.Tweening;
using Extensions;
using FMODUnity;
using Localization;
using Sigtrap.Relays;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Zenject;
using UnityTimer;
using DALDELOR.Scripts.ToolsEngine;

public abstract class PPRHD_ability_base : BaseBehaviour, IConfig
{
	[Inject] private IInput _input;
	[Inject] private PPRHD_player_ability_manager _abilityManager;
	[Inject] private PPRHD_player_weapon_manager _weaponManager;
	[Inject] private MapManager _mapManager;

	[Inject] protected PPRHD_player_locomotion_rb Player { get; private set; }

	[SerializeField] private bool _isUnlockedByDefault = false;
	[SerializeField] private ReactiveProperty<bool> _isUnlocked = new(false);
	[SerializeField] private int _slotNumber = 0;
	[SerializeField] private int _defaultMaxUseCount = 1;
	[SerializeField] private bool _enablePulseOnReady = true;
	[SerializeField] private bool _autoCooldown = true;
	[SerializeField, EventRef] private string _onReadySfx = "event:/SFX/Player/StaminaReady";
	[SerializeField, EventRef] private string _onCantStartSfx = "event:/SFX/Player/StaminaOut";
	[SerializeField] private ReactiveProperty<int> _useCount = new(0);
	[SerializeField] private ReactiveProperty<int> _maxUseCount = new(1);
	/// <summary>
	/// Cooldown progress runs from 0 to 1; a value of 1 means no refill is pending, because charges
	/// are full or a charge has just completed.
	/// </summary>
	[SerializeField] private ReactiveProperty<float> _cooldownProgress = new(1);
	[SerializeField] private Sprite _sprite;
	[SerializeField] private bool _isHidden;
	[SerializeField] private bool _disableCooldownProgress;
	[SerializeField] private float _cooldownInSec;
	protected readonly ReactiveProperty<bool> _isAbilityRunning = new (false);

	public GameKey inputKey;
	public bool holdKeyToUseAbility;
	public float abilityUseTime = 1;
	public bool WASDAffected = true;
	public bool abilityCanBeStoppedByInput;
	public bool asyncAbility;
	public bool canBeRestartedWithoutWait;
	public bool canBeStoppedByAnotherAbility;
	public bool hideWeapon;
	public bool GetInputIgnoringCooldown;

	public PPRHD_first_person_object firstPersonObject;
	
	public bool IsAbilityRunning => _isAbilityRunning.Value;
	protected bool IsStoppingOnDeath { get; private set; }
	public abstract AbilityType Type { get; }
	
	protected UnityTimer.Timer StopAbilityTimer { get; private set; }
	protected PPRHD_player_weapon_manager WeaponManager => _weaponManager;

	public Relay OnAbilityStarted = new();
	public Relay OnAbilityEnded = new();
	public Relay OnAbilityNotAvailable = new();
	public Relay OnAbilityReady = new();
	
	object IConfig.Type => Type;
	public bool IsUnlocked => _isUnlocked.Value;
	public IReadOnlyReactiveProperty<bool> IsUnlockedRx => _isUnlocked;
	public IReadOnlyReactiveProperty<int> UseCount => _useCount;
	public IReadOnlyReactiveProperty<float> CooldownProgress => _cooldownProgress;
	public Sprite Sprite => _sprite;
	public bool DisableCooldownProgress => _disableCooldownProgress;
	public bool EnablePulseOnReady => _enablePulseOnReady;
	public string Localized => Type.Localized();
	public string LocalizedDescription => Type.LocalizedDescription();
	/// <summary>
	/// Only the HandKnife type reports itself as disabled.
	/// </summary>
	public bool IsEnabled => Type is not AbilityType.HandKnife;
	protected virtual bool CanByStoppedByInput => abilityCanBeStoppedByInput;
	/// <summary>
	/// This is a getter-only auto property with no body, so it is false unless a subclass overrides
	/// it.
	/// </summary>
	protected virtual bool CanBeRestarted { get; }
	protected virtual bool CanStopOnRelease => true;
	public bool ShowUseCounter => _maxUseCount.Value > 1;
	public bool IsHidden => _isHidden;
	protected virtual float RestoreMultiplier => 1f;
	
	public int SlotNumber => _slotNumber;
	public IReadOnlyReactiveProperty<int> MaxUseCount => _maxUseCount;
	
	public virtual void InitAbility()
	{
		_isUnlocked.Value = _isUnlockedByDefault;

		// Current and max charges both start at the configured default, so an ability begins fully
		// charged.
		_useCount.Value = _maxUseCount.Value = _defaultMaxUseCount;

		if (firstPersonObject != null)
		{
			// Parents the first-person object under the camera's LocatorBob transform so it
			// follows the view, then hides it until the ability starts.
			firstPersonObject.transform.parent = Player.PlayerCamera.LocatorBob;
			HideFirstPersonObject();
		}
	}

	public void UpdateMaxUseCount(int count)
	{
		// Only a full pool grows with the maximum. With 2 of 2 charges, raising the max to 3 gives
		// 3 of 3; with 1 of 2, it gives 1 of 3 and the running cooldown continues.
		if (_useCount.Value == _maxUseCount.Value)
			_useCount.Value = count;

		_maxUseCount.Value = count;
	}

	public void IncreaseMaxUseCount() => UpdateMaxUseCount(_maxUseCount.Value + 1);

	protected void Update()
	{
		UpdateCounters();
		UpdateInput();
		if (IsAbilityRunning)
			OnUpdate();
		UnityUpdate();
	}

	protected virtual void UnityUpdate() { }
	public void AddCooldownProgress(float amount)
	{
		// Progress is capped at 0.999, so added amounts never complete a charge here; only
		// UpdateCounters crosses 1 and grants the charge.
		if (_cooldownProgress.Value >= 0.999f)
			return;

		_cooldownProgress.Value = Mathf.Min(0.999f, _cooldownProgress.Value + amount);
	}

	public bool IsAbilityCooldownFinished()
	{
		return _cooldownProgress.Value >= 1.0f;
	}

	private void UpdateCounters()
	{
		var cooldownInProgress = _cooldownProgress.Value < 1;

		// With a full pool, progress is pinned at 1 so it reads as ready and nothing accumulates.
		if (_useCount.Value >= _maxUseCount.Value)
		{
			if (cooldownInProgress)
				_cooldownProgress.Value = 1;
			return;
		}

		// Progress at 1 while charges are missing means a refill just finished or a charge was
		// spent, so a new cooldown starts from 0.
		if (!cooldownInProgress)
			_cooldownProgress.Value = 0;

		// A time scale of 0 halts refilling; otherwise unscaled time is used, so slow motion does
		// not slow cooldowns.
		if (Time.timeScale <= 0.0f)
			return;
		
		var newValue = 0f;
		if (_autoCooldown)
		{
			// Example: with _cooldownInSec 4 and RestoreMultiplier 1 at 60 fps, each frame adds
			// about 0.0042, so progress reaches 1 after roughly 4 seconds.
			newValue = Mathf.Clamp01(_cooldownProgress.Value + RestoreMultiplier * Time.unscaledDeltaTime / _cooldownInSec);
		}
		
		_cooldownProgress.Value = newValue;

		if (newValue >= 1)
		{
			_useCount.Value++;
			if (!DisableCooldownProgress)
			{
				GameSounds.Instance.PlayOneShot(_onReadySfx);
			}
			OnAbilityReady?.Dispatch();
			// With several charges the method calls itself once more. If the pool is still not
			// full, progress is now 1, so it resets to 0 and the next charge starts refilling in
			// the same frame.
			if (_maxUseCount.Value > 1)
				UpdateCounters();
		}
	}

	private void UpdateInput()
	{
		// Block inputs for locked abilities
		if (!IsUnlocked || inputKey == GameKey.None || !_input.GameplayEnabled)
			return;
				
		if (_input.GetKeyDown(inputKey))
		{
			// Erase presses are swallowed while the map is open.
			if (inputKey == GameKey.Erase && _mapManager.IsMapOpened.Value)
			{
				return;
			}
			// When WASDAffected is set and movement input is disabled, the press only plays the
			// can't-start sound.
			if (WASDAffected && !_input.WASDEnabled)
			{
				GameSounds.Instance.PlayOneShot(_onCantStartSfx);
				return;
			}
			// OnInputPressed runs before any start or stop decision, so subclasses see every
			// press, including ones that later fail.
			OnInputPressed();
			
			// Interrupts a different running ability that allows it, before this one decides
			// whether to start.
			if (_abilityManager.CurrentAbility && _abilityManager.CurrentAbility.canBeStoppedByAnotherAbility && _abilityManager.CurrentAbility != this)
		    {
                _abilityManager.CurrentAbility.StopAbility();
            }

		    if (holdKeyToUseAbility && _input.GetKey(inputKey) && !IsAbilityRunning)
		    {
		        OnHolding();
		    }

			// A press on a running ability stops it if input may stop it, otherwise restarts it
			// when CanBeRestarted. An idle ability starts only if it is async or no other ability
			// is running.
			if (IsAbilityRunning)
			{
				if (CanByStoppedByInput)
				{
					StopAbility();
				}
				else if (CanBeRestarted)
				{
					TryStartAbility();
				}
			}
			else if (asyncAbility || !_abilityManager.AnyAbilityIsRunning)
			{
				TryStartAbility();
			}
		}
		else if (holdKeyToUseAbility && IsAbilityRunning && !_input.GetKey(inputKey) && CanStopOnRelease)
		{
			// In hold mode, releasing the key stops a running ability when CanStopOnRelease allows
			// it.
			StopAbility();
		}
	}
	
	public virtual void OnHolding()
	{
		
	}

	public virtual void OnInputPressed() { }
	
	protected virtual void ShowFirstPersonObjectOnAbilityStart()
	{
		if (firstPersonObject != null)
			firstPersonObject.gameObject.SetActive(true);
	}
	
	protected virtual void HideFirstPersonObject()
	{
		if (firstPersonObject != null)
			firstPersonObject.gameObject.SetActive(false);
	}
	
	public virtual bool TryStartAbility()
	{
		// A normal start needs the ability to be idle, unlocked and holding at least one charge.
		if (!IsAbilityRunning && IsUnlocked && _useCount.Value > 0)
		{
			StartAbility();
			return true;
		}
		// canBeRestartedWithoutWait skips every check above, including lock state and charges.
		if (canBeRestartedWithoutWait)
		{
			StartAbility();
			return true;
		}

		OnCantStartAbility();
		return false;
	}

	protected virtual void OnCantStartAbility()
    {
        OnAbilityNotAvailable?.Dispatch();
        
        Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay("ability_in_cooldown", false, true, false);

        // With GetInputIgnoringCooldown set, the failed press is still passed to the
        // OnGetAbilityInput hook.
        if (GetInputIgnoringCooldown)
        {
            OnGetAbilityInput();
        }
        if (!_onCantStartSfx.IsNullOrEmpty())
        {
            GameSounds.Instance.PlayOneShot(_onCantStartSfx);
        }
    }

	public virtual void OnGetAbilityInput()
	{
		
	}

    public virtual void StartAbility()
    {
        _isAbilityRunning.Value = true;
        ShowFirstPersonObjectOnAbilityStart();

        // A zero cooldown means charges are never spent.
        if (_cooldownInSec > 0)
            _useCount.Value--;

        if (hideWeapon)
        {
            _weaponManager.HideWeaponAndLockWeaponUse(true);
        }

        // Timed abilities stop themselves after abilityUseTime seconds. Any earlier timer is
        // cancelled first so that a restart does not end early.
        if (!holdKeyToUseAbility && abilityUseTime > 0)
        {
            StopAbilityTimer?.Cancel();
            StopAbilityTimer = Timer.Register(abilityUseTime, () => StopAbilityByTimer());
        }

        OnAbilityStarted?.Dispatch();
    }

    public virtual void OnUpdate() { }

    protected virtual void StopAbilityByTimer()
    {
        StopAbility();
    }
    
    public bool TryStopAbility()
    {
        if (IsAbilityRunning)
        {
            StopAbility();
            return true;
        }

        return false;
    }

    public virtual void StopAbility()
    {
        StopAbilityTimer?.Cancel();
        StopAbilityTimer = null;

        // OnAbilityEnded fires before the running flag clears, so listeners still see
        // IsAbilityRunning as true.
        OnAbilityEnded?.Dispatch();

        _isAbilityRunning.Value = false;
        EndFirstPersonObject();
    }

    protected virtual void EndFirstPersonObject()
    {
        HideFirstPersonObject();

        // While stopping on death, the weapon stays hidden.
        if (hideWeapon && !IsStoppingOnDeath)
        {
            _weaponManager.ShowWeaponAndUnlockWeaponUse(false);
        }
    }

    public virtual void StopOnDeath()
    {
        if (IsAbilityRunning)
        {
            IsStoppingOnDeath = true;
            // The finally block clears the death flag even if StopAbility throws.
            try
            {
                StopAbility();
            }
            finally
            {
                IsStoppingOnDeath = false;
            }
        }

        // The first-person object is hidden even when nothing was running.
        if (firstPersonObject != null)
        {
            firstPersonObject.gameObject.SetActive(false);
        }

    }

    public virtual void UnlockLockAbility(bool unlock)
    {
        _isUnlocked.Value = unlock;
    }

    /// <summary>
    /// Save record. IsRunning and CustomLevel keep their default values unless a subclass fills
    /// them.
    /// </summary>
    [System.Serializable]
    public class Serialized
    {
        public AbilityType Type;
        public bool IsUnlocked;
        public int UseCounter;
        public int MaxUses;
        public bool IsRunning;
        public int CustomLevel;
    }

    public virtual Serialized Serialize() => new()
    {
        Type = Type,
        IsUnlocked = IsUnlocked,
        UseCounter = _useCount.Value,
        MaxUses = _maxUseCount.Value,
    };

    /// <summary>
    /// Restores unlock state and charge counts without starting the ability, then calls
    /// OnGameLoaded so subclasses can restore their own state.
    /// </summary>
    public virtual void Deserialize(Serialized serialized)
    {
        _isUnlocked.Value = serialized.IsUnlocked;
        _useCount.Value = serialized.UseCounter;
        _maxUseCount.Value = serialized.MaxUses;
        OnGameLoaded();
    }

    protected virtual void OnGameLoaded() { }
}
