/*
 * Armor that sits in front of an entity's health as a damage handler. TryHandle lets it soak part
 * or all of each hit, and Decrease drains the shared reactive amount; on the hit that takes the
 * amount to zero, Decrease runs the break sequence. Enemy armor zeroes every hit it takes and
 * swaps the entity's hit material while it is up. It can also strip, ricochet player shots and
 * switch the AI state when it breaks. Player armor passes the unabsorbed remainder on and flashes
 * the screen. Construct must run before any damage, because it resolves the health components and
 * fills the amount.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using Sigtrap.Relays;
using UnityEngine;
using UnityEngine.Serialization;
using UniRx;
using DALDELOR.Scripts.ToolsEngine;

namespace Gameplay
{
	public class Armor : BaseBehaviour, IDamageHandler
	{
		/// <summary>
		/// Assigned directly in Construct, and added on top of what is left by Restore.
		/// </summary>
		[SerializeField] float _startAmount = 100f;
		/// <summary>
		/// Percent of each hit that the armor soaks: 100 takes all of it, 0 takes none.
		/// </summary>
		[SerializeField] int _absorbPercent = 100;
		[SerializeField] float _maxAmount = 100f;
		public bool IsEnemy;
		[SerializeField] PPRHD_Data_DamageModifier _damageModifiers;
		[SerializeField] PPRHD_AI_State _stateAfterArmorGone = PPRHD_AI_State.Fall;
		[SerializeField] float _fallForce = 25f;
		[SerializeField] bool _makeKickable;
		[SerializeField] bool _makeTrowable;
		[SerializeField] bool _makeJumpable;
		[SerializeField] float _dealDamageAfterArmorGone;
		[SerializeField] PPRHD_Entity_Health.PPRHD_hit_material _armorHitMaterial = PPRHD_Entity_Health.PPRHD_hit_material.Metal;
		[SerializeField] bool spawnBloodOnArmorDestroy = true;
		[SerializeField] bool spawnMetalOnArmorDestroy = true;
		[Tooltip("player bullets and pellets this armor stops bounce off and hit mobs and props around")]
		[SerializeField] bool _ricochetShots = false;
		[Tooltip("degrees under the horizon the ricochet goes")]
		[SerializeField] Vector2 _ricochetPitchDown = new Vector2(3, 15);
		[Tooltip("ricochets never go inside this cone toward the shooter")]
		[SerializeField, Range(0, 180)] float _ricochetBackCone = 60;
		bool ShowRicochet => IsEnemy && _ricochetShots;
		PPRHD_Entity_Health.PPRHD_hit_material _ogHitMaterial;

		/// <summary>
		/// Every write except the one in Construct goes through SetAmount, so the value stays
		/// within 0 to _maxAmount.
		/// </summary>
		readonly UniRx.ReactiveProperty<float> _amount = new UniRx.ReactiveProperty<float>();
		public IReadOnlyReactiveProperty<float> Amount => _amount;
		readonly UniRx.ReactiveProperty<bool> _isArmorOn = new UniRx.ReactiveProperty<bool>();
		public IReadOnlyReactiveProperty<bool> IsArmorOn => _isArmorOn;
		public Relay<float> OnArmorTakenDamage { get; } = new();
		public Relay OnArmorDestroyed { get; } = new();
		public List<GameObject> ArmorObjectsToHide;

		PPRHD_Health_Base _health;
		PPRHD_Entity_Health _entityHealth;
		PPRHD_AI_Health _aiHealth;
		/// <summary>
		/// Kept so the break sequence in Decrease can push the body away from the position of the
		/// latest hit.
		/// </summary>
		PPRHD_Damage _lastDamage;

		protected override void Construct()
		{
			// Written directly rather than through SetAmount, so a start above _maxAmount is kept
			// until the next change.
			_amount.Value = _startAmount;
			_health = GetComponent<PPRHD_Health_Base>();
			if (IsEnemy)
			{
				// Enemy armor requires the health to be a PPRHD_Entity_Health, or this cast
				// throws. The entity's hit material is swapped for the armor's, and the original
				// is kept to be restored on break.
				_entityHealth = (PPRHD_Entity_Health)_health;
				_ogHitMaterial = _entityHealth.MyHitMaterial;
				_entityHealth.MyHitMaterial = _armorHitMaterial;
				// _aiHealth stays null for entities that are not AI, and every AI step in Decrease
				// checks it first.
				if (_entityHealth is PPRHD_AI_Health)
				{
					_aiHealth = (PPRHD_AI_Health)_entityHealth;
				}
			}

			_isArmorOn.Value = true;
		}

		public bool TryHandle(PPRHD_Damage damage)
		{
			// Stored before the early returns, so even an ignored hit becomes the last damage.
			_lastDamage = damage;
			// Empty armor, or damage flagged to skip it, reports the hit as unhandled and changes
			// nothing else.
			if (_amount.Value <= 0f || damage.IsIgnored || damage.IgnoreArmor)
			{
				return false;
			}

			// Stripping empties the armor in one go, and the hit is reported as unhandled with its
			// amount untouched.
			if (IsEnemy && damage.StripsArmor)
			{
				Strip(damage);
				return false;
			}

			// The type is swapped only for the modifier lookup, so an explosion-style hit uses the
			// explosion modifier. It is then put back so later code sees the real type.
			if (IsEnemy && _damageModifiers)
			{
				PPRHD_damage_type originalType = damage.DamageType;
				if (damage.HitsArmorAsExplosion)
				{
					damage.DamageType = PPRHD_damage_type.Explosion;
				}
				_damageModifiers.TryHandle(damage);
				damage.DamageType = originalType;
			}

			// Example: with 30 armor and a 50 hit, absorbing 100 percent gives min(30, 50) = 30,
			// while absorbing 50 percent gives min(30, 25) = 25.
			float absorbedDamageAmount = Mathf.Min(_amount.Value, damage.DamageAmount * (_absorbPercent / 100f));
			Decrease(absorbedDamageAmount);

			if (IsEnemy)
			{
				// Enemy armor swallows the whole hit even when it absorbed less; in the example,
				// the leftover 20 never reaches health.
				damage.DamageAmount = 0f;
			}
			else
			{
				// Player armor passes the remainder on: 50 − 30 = 20.
				damage.DamageAmount -= absorbedDamageAmount;
				if (!damage.NoFeedback)
				{
					GameSounds.Instance.PlayOneShot(Sfx.Player_PickupArmor, transform.position);
					PPRHD_player_feedback.Instance.TOOLS_FlashScreenArmor();
				}
			}

			// Only a fully absorbed hit is marked Absorbed; the method still returns true for
			// partly absorbed hits.
			if (damage.DamageAmount <= 0f)
			{
				damage.DamageAmount = 0f;
				damage.OnHandled(DamageHandleResult.Absorbed);
				if (IsEnemy)
				{
					GameSounds.Instance.PlayOneShot(Sfx.Player_PickupArmor, transform.position);

					PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ShieldBlock, damage.HitPosition + damage.HitDirection * 0.1f);

					// Checked after Decrease, so the hit that empties the armor never ricochets.
					if (Ricochets(damage))
					{
						damage.RicochetArmor = this;
					}
				}
			}

			return true;
		}

		// Wipes the armor and finishes off every weak point still alive.
		void Strip(PPRHD_Damage damage)
		{
			Decrease(_amount.Value);
			damage.NoDoubleDamage = true;

			foreach (AI.WeakPoint weakPoint in GetComponentsInChildren<AI.WeakPoint>())
			{
				if (!weakPoint.IsDead)
				{
					// Max with 1 means a weak point reporting zero health still receives a
					// damaging hit.
					weakPoint.Damage(new PPRHD_Damage(Mathf.Max(weakPoint.HealthAmount, 1f), weakPoint.CenterTransform.position, damage.HitDirection, 0f, damage.Attacker, null, false, damage.DamageType));
				}
			}
		}

		bool Ricochets(PPRHD_Damage damage)
		{
			// Requires bullets or pellets that are not treated as explosions, armor still left,
			// and a player as the attacker.
			bool passes = _ricochetShots
				&& _amount.Value > 0f
				&& !damage.HitsArmorAsExplosion
				&& damage.DamageType is PPRHD_damage_type.BulletGeneric or PPRHD_damage_type.ShotgunPellet;
			return passes && damage.AttackerIsPlayer;
		}

		// Away from the shooter, never back into them, randomized pitch and yaw.
		public Vector3 GetRicochetDirection(Vector3 shooterPosition)
		{
			// Flattened to the horizontal plane, so only the shooter's bearing counts. A shooter
			// straight above or on the spot gets a random yaw.
			Vector3 toShooter = shooterPosition - transform.position;
			toShooter.y = 0;
			float backYaw = toShooter.sqrMagnitude > 0.0001f
				? Quaternion.LookRotation(-toShooter).eulerAngles.y
				: Random.Range(0f, 360f);
			// Example: a back cone of 60 gives a half-opening of 120, so the yaw stays within 120
			// of straight away and at least 60 off the shooter's bearing. A positive Euler x tilts
			// the direction below the horizon.
			float halfOpening = 180f - _ricochetBackCone;
			float yaw = backYaw + Random.Range(-halfOpening, halfOpening);
			return Quaternion.Euler(Random.Range(_ricochetPitchDown.x, _ricochetPitchDown.y), yaw, 0f) * Vector3.forward;
		}

		public bool NullifiesDamageType(PPRHD_damage_type damageType)
		{
			// Only enemy armor that is still up can nullify a damage type.
			if (_amount.Value <= 0f || !_isArmorOn.Value)
			{
				return false;
			}
			if (!IsEnemy)
			{
				return false;
			}

			if (_damageModifiers)
			{
				// A modifier with a multiplier of zero or less nullifies its type, and with
				// ArmorRules set, any type without a modifier is nullified.
				if (_damageModifiers.TryGet(damageType, out DamageModifier damageModifier))
				{
					if (damageModifier.Multilplier <= 0f)
					{
						return true;
					}
				}
				else if (_damageModifiers.ArmorRules)
				{
					return true;
				}
			}

			// Otherwise the type counts as nullified only when the armor absorbs nothing.
			return _absorbPercent <= 0;
		}

		public void Increase(float amount)
		{
			SetAmount(_amount.Value + amount);
		}

		public void Decrease(float amount)
		{
			// Clamped, so the dispatched value is what was actually removed: with 30 left,
			// Decrease(50) dispatches 30.
			amount = Mathf.Min(_amount.Value, amount);
			// Read before the change, so the break sequence runs only on the step from above zero
			// to zero; Decrease on empty armor just dispatches 0.
			bool wasArmorOn = _amount.Value > 0f;

			SetAmount(_amount.Value - amount);
			OnArmorTakenDamage.Dispatch(amount);

			// An exact compare works because SetAmount clamps to exactly 0.
			if (_amount.Value.Equals(0f) & wasArmorOn)
			{
				OnArmorDestroyed.Dispatch();

				if (_aiHealth)
				{
					_aiHealth.Agent.RunState(_stateAfterArmorGone);
				}

				if (_aiHealth && _stateAfterArmorGone == PPRHD_AI_State.Fall)
				{
					// The impulse points away from the last hit, tilted upward by adding
					// Vector3.up before normalizing.
					_aiHealth.rb.AddForce((PPRHD_static_tools.GetDirectionAtoB(_lastDamage.HitPosition, _entityHealth.transform.position) + Vector3.up)
						.normalized * _fallForce, ForceMode.Impulse);
				}

				PPRHD_player_feedback.Instance.freeze_frame_than_slowmo(0.2f, 1, 0.5f, true);
				// Enemies use the entity's centre, and AI bodies use their agent's centre
				// position.
				Vector3 criticalHitVfxPos = IsEnemy ? _entityHealth.CenterTransform.position : transform.position;
				if (_aiHealth)
				{
					criticalHitVfxPos = _aiHealth.Agent.CenterPosition;
				}
				PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.CriticalHitVfx, criticalHitVfxPos);
				PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ShieldBroken, criticalHitVfxPos);

				foreach (GameObject item in ArmorObjectsToHide)
				{
					item.SetActive(false);
					if (spawnBloodOnArmorDestroy)
					{
						PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHit, item.transform.position, scale: 3f);
					}

					if (spawnMetalOnArmorDestroy)
					{
						PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesMetalDestroyed, item.transform.position);
						PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesMetalHit, item.transform.position, Vector3.up);
					}
				}

				if (IsEnemy)
				{
					// Puts back the hit material that Construct replaced.
					_entityHealth.MyHitMaterial = _ogHitMaterial;
				}

				if (_aiHealth)
				{
					if (_makeKickable)
					{
						_aiHealth.kickableIfNormal = true;
					}
					if (_makeJumpable)
					{
						_aiHealth.jumpableOn = true;
					}
					if (_makeTrowable)
					{
						_aiHealth.trowableOnSlide = true;
					}
					if (_dealDamageAfterArmorGone > 0)
					{
						_aiHealth.Damage(new PPRHD_Damage(_dealDamageAfterArmorGone));
					}
				}

				// Set last, so IsArmorOn subscribers are notified after the whole break sequence
				// has run.
				_isArmorOn.Value = false;
			}
		}

		public void Destroy()
		{
			Decrease(_amount.Value);
		}

		public void SetAmount(float amount)
		{
			// Writing through here never dispatches or breaks, so SetAmount(0) empties the armor
			// silently.
			_amount.Value = Mathf.Clamp(amount, 0f, _maxAmount);
		}

		public void SetMax(float amount)
		{
			// Does not re-clamp the current amount; the next SetAmount call does.
			_maxAmount = amount;
		}

		public float GetMax()
		{
			return _maxAmount;
		}

		public void Pickup(PPRHD_ItemPickupType pickupType, float amount)
		{
			GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupArmor");
			// The added amount is capped at _maxAmount.
			Increase(amount);
		}

		public void LoadFromProgress(float amount)
		{
			// Goes through SetAmount, so loading raises no damage or break events.
			SetAmount(amount);
		}

		//------------------------ Restore -----------------------------------

		public void Restore()
		{
			// Adds the start amount to whatever is left, capped at max, without dispatching
			// anything.
			Increase(_startAmount);
			_isArmorOn.Value = true;

			if (IsEnemy)
			{
				_aiHealth.Agent.RunState(PPRHD_AI_State.Taunt);
			}

			foreach (GameObject item in ArmorObjectsToHide)
			{
				item.SetActive(true);
			}
		}
	}
}
