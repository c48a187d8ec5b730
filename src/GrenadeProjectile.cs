/*
 * Runs a thrown grenade. Its graphics stay hidden until it has moved a set distance from its spawn
 * point. An explosive grenade detonates after its fuse once it is resting on ground, or at once on
 * a trigger hit whose layer is in destroyOnHitMask. A trigger hit can also apply a status effect
 * in an area. Detonate scales the enemy damage by character, game mode and player buffs, spawns
 * and fires an explosion, raises OnGrenadeDetonated and destroys the grenade.
 */
using System;
using Extensions;
using Gameplay;
using DALDELOR.Scripts.ToolsEngine;
using Progress;
using Sigtrap.Relays;
using Unity.Collections;
using UnityEngine;
using Zenject;

public class GrenadeProjectile : MonoBehaviour
{
	[Inject]
	private IGameProfile _gameProfile;
	[Header("Base")]
	public float DistanceFromStartPointToUnhide = 2f;
	public LayerMask destroyOnHitMask;
	public GameObject GraphicsToUnhideWithDistance;
	public GameObject OnHitVFX;
	[Header("AOE")]
	public bool AOE;
	public float AOE_Radius = 5f;
	public StatusEffectPreset StatisEffectToApplyOnCollision;
	[Header("Explosive")]
	public bool Explosion = true;
	public float stunRadius = 10f;
	public float DamageAmountToPlayer;
	public float DamageAmountToEnemies = 10f;
	public float timeToExplode = 2f;
	public PPRHD_Explosion.PPRHD_ExplosionScale ExplosionScale;
	[ReadOnly]
	public float HitForce = 25f;
	/// <summary>
	/// Raised once per grenade: by Detonate for explosive grenades, and by OnTriggerEnter for
	/// non-explosive ones.
	/// </summary>
	public Relay OnGrenadeDetonated = new Relay();
	private PPRHD_player_locomotion_rb _player;
	private ManualTimer _explodeTimer;
	private Vector3 _startPosition;
	private Rigidbody _rb;
	/// <summary>
	/// Exposes the Rigidbody cached in Awake. It is null before Awake runs.
	/// </summary>
	public Rigidbody RB => _rb;

	private void Awake()
	{
		_player = Singleton<PPRHD_player_locomotion_rb>.Instance;
		// The fuse length is read here, so changing timeToExplode after Awake has no effect. The
		// timer only advances through Update(forward: true).
		_explodeTimer = new ManualTimer(timeToExplode);
		_rb = GetComponent<Rigidbody>();
	}

	private void Start()
	{
		GraphicsToUnhideWithDistance.SetActive(value: false);
		// Start point used by Update for the unhide distance check.
		_startPosition = base.transform.position;
	}

	private void OnTriggerEnter(Collider other)
	{
		if ((destroyOnHitMask.value & (1 << other.gameObject.layer)) == 0)
		{
			return;
		}
		if (AOE)
		{
			// Every collider in the radius on destroyOnHitMask whose parent chain has a status
			// effect manager receives the preset.
			Collider[] array = Physics.OverlapSphere(base.transform.position, AOE_Radius, destroyOnHitMask);
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].TryGetComponentInParent<MELDEVO_StatusEffectManager>(out var component))
				{
					component.AddStatusEffect(StatisEffectToApplyOnCollision);
				}
			}
		}
		if (Explosion)
		{
			PPRHD_Damage damage = new PPRHD_Damage
			{
				DamageType = PPRHD_damage_type.ExplosionDetonation,
				Attacker = base.gameObject
			};
			// The probe damage is offered to a DamageHandler on the hit collider or a parent. If
			// the handler marks it ignored, the method returns before anything else, so the
			// grenade survives and keeps flying.
			if ((other.TryGetComponent<DamageHandler>(out var component2) || other.TryGetComponentInParent<DamageHandler>(out component2)) && component2.TryHandle(damage) && damage.IsIgnored)
			{
				return;
			}
			Detonate();
		}
		if ((bool)OnHitVFX)
		{
			UnityEngine.Object.Instantiate(OnHitVFX, base.transform.position, Quaternion.identity).transform.forward = Vector3.up;
		}
		Singleton<PPRHD_player_feedback>.Instance.ShakeSmall(base.transform.position);
		// Explosive grenades have already raised the event inside Detonate, so it is only raised
		// here for the non-explosive kind.
		if (!Explosion)
		{
			OnGrenadeDetonated?.Dispatch();
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void Reflect(Vector3 direction)
	{
		// The grenade faces the direction with its Y set to 0.8. The impulse uses the raw
		// direction, scaled by a quarter of HitForce (6.25 at the default 25).
		base.transform.forward = direction.WithY(0.8f).normalized;
		_rb.AddForce(direction * HitForce / 4f, ForceMode.Impulse);
	}

	private void Update()
	{
		if (Vector3.Distance(base.transform.position, _startPosition) >= DistanceFromStartPointToUnhide)
		{
			GraphicsToUnhideWithDistance.SetActive(value: true);
		}
		if (Explosion)
		{
			_explodeTimer.Update(forward: true);
			// A finished fuse alone is not enough: while the grenade is airborne it waits and is
			// checked again every frame.
			if (_explodeTimer.IsFinished.Value && isGrounded())
			{
				Detonate();
			}
		}
	}

	public void Detonate()
	{
		float damageAmount = DamageAmountToEnemies;
		// Example: base 10, Hp1 character gives 40, and a 1.5 buff multiplier then gives 60.
		if (_gameProfile.CurrentCharacter == Characters.CharacterType.Hp1)
		{
			damageAmount *= 4f;
		}
		if (PPRHD_Game.OverworlderHealDamageActive)
		{
			damageAmount *= PPRHD_Game.OverworlderDamageMp;
		}
		damageAmount *= PlayerBuffs.DamageMultiplier;
		// Created with AutoDetonate false, so the type, radius, VFX and mask below are set before
		// DetonateExplosion fires it.
		PPRHD_Explosion pPRHD_Explosion = Singleton<PPRHD_Game>.Instance.SpawnExplosion(AutoDetonate: false, base.transform.position, _player.gameObject, ExplosionScale, DamageAmountToPlayer, damageAmount, HitForce, false, 1f, false, 1f, false);
		pPRHD_Explosion.DamageType = PPRHD_damage_type.Grenade;
		pPRHD_Explosion.CustomRadius = stunRadius;
		pPRHD_Explosion.CustomVFX = PPRHD_VFX_tools.Data.GrenadeExplosion;
		// Only the AI and player layers are affected by this explosion.
		pPRHD_Explosion.ExplosionMask = LayerMask.GetMask("PPRHD_AI", "PPRHD_Player");
		pPRHD_Explosion.DetonateExplosion();
		OnGrenadeDetonated?.Dispatch();
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private bool isGrounded()
	{
		RaycastHit hitInfo;
		// A 0.1 radius sphere starts 0.1 above the pivot and sweeps 0.25 down, so it finds
		// surfaces up to about 0.25 below the pivot.
		return Physics.SphereCast(new Ray(base.transform.position + Vector3.up * 0.1f, Vector3.down), 0.1f, out hitInfo, 0.25f, LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_AI"));
	}
}
