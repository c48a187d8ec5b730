/*
 * Tracks an object's health and max health in reactive properties and turns incoming damage and
 * healing into health changes, effects and events. Damage passes through the armor handler, the
 * DamageHandler component added in Construct, and the damage modifiers, in that order. If any
 * handler marks the damage ignored, only block effects play. Otherwise it records the hit, raises
 * OnDamaged (and OnOverdamaged for very large hits), lowers health unless Immortal, pushes the
 * rigidbody and checks for death. Heal applies the overheal rules, which the HealthAmount setter
 * also enforces.
 */
using System.Collections.Generic;
using System.Linq;
using Characters;
using FMODUnity;
using Gameplay;
using DALDELOR.Scripts;
using GarleRix.Scripting;
using Saves;
using Sigtrap.Relays;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Zenject;
using ToolsEngine = DALDELOR.Scripts.ToolsEngine;

public class PPRHD_Health_Base : BaseBehaviour{

	[Inject]
	private PPRHD_player_camera _playerCamera;

	#region temp-bool

	public bool stopDashingAfterHit=true;
	public float slowMoTimeOnHit = 0.2f;

	#endregion
	[SerializeField, Header("Basic")
		, FormerlySerializedAs("_oldHealthValue")
		, FormerlySerializedAs("healthAmount")
	]
	private float _initialHealthValue = 100f;
	[SerializeField
		, FormerlySerializedAs("_oldMaxHealthValue")
		, FormerlySerializedAs("healthAmountMax")]
	private float _initialMaxHealthValue = 100f;
	public bool IsDead;

	public PPRHD_Data_DamageModifier DamageModifiers;
	public bool Immortal;
	[SerializeField]
	private ReactiveProperty<float> _health = new ReactiveProperty<float>(100f);
	/// <summary>
	/// The setter clamps negatives to 0 and clears overheal. Values above max stay only when
	/// IsOverhealed is already set. With max 100, setting 130 keeps 130 if overhealed and gives 100
	/// otherwise. Any value within range clears IsOverhealed.
	/// </summary>
	public float HealthAmount { 
		get => _health.Value; 
		set
		{
			var requestedHealth = value;
			if (requestedHealth < 0f)
			{
				requestedHealth = 0f;
				IsOverhealed = false;
			}
			else if (requestedHealth > HealthAmountMax)
			{
				if (!IsOverhealed)
				{
					requestedHealth = HealthAmountMax;
				}
			}
			else if (IsOverhealed)
			{
				IsOverhealed = false;
			}
			
			_health.Value = requestedHealth;
		}
	}

	[SerializeField]
	private ReactiveProperty<float> _healthMax = new ReactiveProperty<float>(100f);
	public float HealthAmountMax { 
		get => _healthMax.Value;
		set => _healthMax.Value = value;
	}

	public virtual float HealthPercent => HealthAmount / HealthAmountMax * 100f;
	
	public bool IsOverhealed { get; protected set; }

	public bool WasOverdamaged { get; private set; }

	private ObjectCenter _objectCenter;
	/// <summary>
	/// Falls back to this object's own transform when Construct found no ObjectCenter among the
	/// children.
	/// </summary>
	public Transform CenterTransform => _objectCenter?.transform ?? transform;
	

	public IReadOnlyReactiveProperty<float> HealthAmountRx => _health;
	public IReadOnlyReactiveProperty<float> HealthAmountMaxRx => _healthMax;
	
	public DamageHandlerConfig DamageHandlerConfig => _damageHandlerConfig;
	[Header("Damage handling")]
	[SerializeField]
	private DamageHandlerConfig _damageHandlerConfig;

	/// <summary>
	/// These three handlers may each mark the damage ignored, and Damage runs them in armor,
	/// generic, modifiers order.
	/// </summary>
	private IDamageHandler _damageHandler;
	private IDamageHandler _armorDamageHandler;
	private IDamageHandler _modifiersDamageHandler;

	public readonly Relay<PPRHD_Damage> OnDamaged = new Relay<PPRHD_Damage>();
	public readonly Relay<PPRHD_Damage> OnOverdamaged = new Relay<PPRHD_Damage>();
	public readonly Relay OnHealed = new Relay();
	public readonly Relay<PPRHD_Damage> OnDied = new Relay<PPRHD_Damage>();
    public readonly Relay<RaycastHit> RBKickedByPlayerReachedWall=new Relay<RaycastHit>();
    
    [Space] public UnityEvent OnDamagedUnityEvent;
    
	[SLevelScript(Category = "Health")]
	public UnityEvent OnKilled;


	#region LOG-&-SFX

	[EventRef] public string onHitSound;
	[EventRef] public string onDeathSound;

	private const string FireDamageSound = "event:/SFX/Level/Fire/FireDamage";
	private float _lastFireDamageSoundTime = float.NegativeInfinity;
	private const float FireDamageSoundGap = 0.3f;

	#endregion
	#region Hacks
	[Header("Hacks")]
	public Color tintHack = Color.white;
	#endregion
	#region Add-Params

	[Header("AddParams")]
	public bool noTimeSlowdown;

	public bool noJumpAfterHit;

	#endregion
	#region Counters
	public List<Collider> MyColliders = new List<Collider>();

	#endregion
	#region Rigidbody
	[Header("RB")]
	public Rigidbody rb;

	[HideInInspector]
	public GameObject LastAttacker;
	protected PPRHD_Damage lastDamage = new PPRHD_Damage();

	protected float lastHealthAmount;



	#endregion


	private void ApplyHealthValues(){
		_health.Value = _initialHealthValue;
		_healthMax.Value = _initialMaxHealthValue;
	}

	/// <summary>
	/// Health is reset from the serialized initial values, which replace the reactive properties'
	/// defaults. The DamageHandler is added here and injected so that it has its dependencies
	/// before Damage uses it.
	/// </summary>
	protected override void Construct(){
		base.Construct();
		ApplyHealthValues();
		WasOverdamaged = false;
		_armorDamageHandler = GetComponent<Armor>();
		_modifiersDamageHandler = DamageModifiers;
		
		_damageHandler = gameObject.AddComponent<DamageHandler>();
		DiContainer.Inject(_damageHandler);
		
		if (_objectCenter == null) _objectCenter = GetComponentInChildren<ObjectCenter>();
		
        _armorDamageHandler = GetComponent<Armor>();

        MyColliders = GetComponentsInChildren<Collider>().ToList();

		if(rb==null && GetComponent<Rigidbody>()){
			rb = GetComponent<Rigidbody>();
		}

		// Reading materials gives each renderer its own material instances, so the tint does not
		// change shared materials.
		if(tintHack!=Color.white){
			foreach(Renderer r in GetComponentsInChildren<Renderer>()){
				foreach (Material mat in r.materials){
					mat.color=tintHack;
				}
			}
		}

		_ = ToolsEngine.Singleton<PPRHD_Game>.Instance.DEBUG_MODE;
	}
    
    public void SwitchModifiers(PPRHD_Data_DamageModifier modTwo){
        _modifiersDamageHandler = modTwo;
    }

	protected virtual void Start(){ }

    protected virtual void Update(){ }

	/// <summary>
	/// Asks the config how a damage type would be handled, without applying any damage.
	/// </summary>
	public DamageHandleResult GetPotentialDamageHandleResult(PPRHD_damage_type damageType)
	{
		return DamageHandlerConfig.GetHandleResult(damageType);
	}

	public virtual void Damage(PPRHD_Damage damage){

		if (IsDead) return;

		_armorDamageHandler?.TryHandle(damage);
		_damageHandler?.TryHandle(damage);
		_modifiersDamageHandler?.TryHandle(damage);

		// Missing hit data is filled so the block effect appears at the object's center, offset
		// 0.1 along the hit direction.
		if (damage.IsIgnored)
		{
			if(damage.HitPosition == default)
				damage.HitPosition = CenterTransform.position;
			if(damage.HitDirection == Vector3.zero)
				damage.HitDirection = Vector3.up;
			GameSounds.Instance.PlayOneShot(Sfx.Player_PickupArmor, damage.HitPosition);
			PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ShieldBlock, damage.HitPosition + damage.HitDirection*0.1f);
			return;
		}

		if (damage.DamageType == PPRHD_damage_type.Fire)
		{
			// Throttles fire sounds: hits at 0.0, 0.1 and 0.35 seconds play sounds only at 0.0 and
			// 0.35.
			if (Time.time - _lastFireDamageSoundTime >= FireDamageSoundGap)
			{
				_lastFireDamageSoundTime = Time.time;
				GameSounds.Instance.PlayOneShot(FireDamageSound, transform.position);
			}
		}
		else
		{
			GameSounds.Instance.PlayOneShot(onHitSound, transform.position);
		}
		

		if(damage.HitCollider==null && MyColliders.Count>0){ // hack если нет коллайдера просто кидаем первый
			damage.HitCollider=MyColliders[0];
		}

		LastAttacker = damage.Attacker;
		lastDamage = damage;
		// Health is captured before it is reduced, so subclasses can compare it with the value
		// after the hit.
		lastHealthAmount = HealthAmount;
		OnDamaged?.Dispatch(damage);
		// With health 30 and max 100, a hit of 130 or more counts as overdamage. This check runs
		// even when Immortal is set.
		if (damage.DamageAmount >= lastHealthAmount + HealthAmountMax)
		{
			WasOverdamaged = true;
			OnOverdamaged?.Dispatch(damage);
		}
		// An immortal target still gets events, sound and force, but its health does not change,
		// so CheckForDeath does not kill it unless health is already at or below zero.
		if(!Immortal) HealthAmount -= damage.DamageAmount;
		if (damage.HitForce > 0)
		{
			AddForceOnDamage(damage);
		}

		OnDamagedUnityEvent?.Invoke();
		CheckForDeath(damage);
	}

	protected virtual void AddForceOnDamage(PPRHD_Damage damage){
		if(rb!=null)
			rb.AddForceAtPosition(damage.HitForce * damage.HitDirection, damage.HitPosition, ForceMode.Impulse);
	}

	public virtual void CheckForDeath(PPRHD_Damage damage){
		if (HealthAmount <= 0f && !IsDead) Die(damage);
	}

	/// <summary>
	/// IsDead is set before the listeners run, so any Damage or Heal they trigger returns early.
	/// </summary>
	public virtual void Die(PPRHD_Damage damage){
		GameSounds.Instance.PlayOneShot(onDeathSound, transform.position);
		IsDead = true;
		OnDied?.Dispatch(damage);
		OnKilled?.Invoke();
	}
	
	protected void MarkSaveTargetDestroyed()
	{
		if (TryGetComponent(out ToBeSaved save))
		{
			save.MarkDestroyed();
		}
	}

	[SLevelScript("Die", Category = "Health")]
    public void DieSimple(bool destroyObject = true, bool damage = false)
	{
		if (IsDead) return;
		
		HealthAmount = 0;
		IsDead = true;
		
		if (destroyObject) MarkSaveTargetDestroyed();
		
		OnDied?.Dispatch(new PPRHD_Damage());
		
		if (destroyObject) Destroy(gameObject);

		if (damage) Die(new PPRHD_Damage(999));
	}

	public virtual void Heal(float amount, bool allowOverHeal = false, bool sound=true, bool useVfx=true){
		
		if (IsDead) return;
		
		// For the player's Hp1 character type, overheal is always turned off, whatever the caller
		// asked for.
		if(ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.CharacterType == CharacterType.Hp1)
			allowOverHeal = false;
		
		// With health 90 and max 100, healing 20 gives 100 without overheal. With overheal it
		// gives 110, and IsOverhealed is set first so that the setter keeps the value.
		var requestedHealth = HealthAmount + amount;
		if (requestedHealth > HealthAmountMax && !allowOverHeal)
		{
			requestedHealth = Mathf.Clamp(requestedHealth, 0, HealthAmountMax);
		}

		// An already overhealed target ignores heals that don't allow overheal, and OnHealed is
		// not dispatched.
		if (IsOverhealed)
		{
			if (!allowOverHeal)
			{
				return;
			}
		}
		else if (requestedHealth > HealthAmountMax & allowOverHeal)
		{
			IsOverhealed = true;
		}

		HealthAmount = Mathf.Clamp(requestedHealth, 0, 222);

		
		// Screen flash, sound and VFX play only for player health. The flash alpha rises with the
		// amount: 25 gives 0.4, and 50 or more gives 0.7, because Lerp clamps.
		if(sound && this is PPRHD_Player_Health){
			Color col = Color.green; col.a = Mathf.Lerp(0.1f,0.7f,amount/50.0f);
			ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.flash_screen(col, 1.0f, -1.0f);
			GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupHealth", transform.position);

			if(useVfx){
				// Heals of 2 or more scale the VFX by half the amount. Smaller heals play it at
				// 1.0 half the time.
				if(amount>=2f){
					_playerCamera.healVfx.PlayHealVFX(amount/2.0f);
				}else if(Assets.Scripts.Utils.RandomUtil.GetChance(0.5f)){
					_playerCamera.healVfx.PlayHealVFX(1.0f);
				}
			}
		}
		OnHealed?.Dispatch();
	}

	public void UpdateImmortal(bool immortal){
		Immortal=immortal;
	}
}
