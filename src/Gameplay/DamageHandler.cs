/*
 * Decides whether an incoming hit is handled instead of applied. For hits between the player and a
 * non-player, a character-level hook decides first. If that gives None, the health component's
 * config picks a result for the damage type. Reflected and Avoided results go through a dispatch
 * table whose methods may return None when the object can't act. Construct must run before
 * TryHandle because it fills the health, agent, table and config that TryHandle reads.
 */
using System.Collections.Generic;
using AI.Agents;
using AI.States;
using Characters;
using Extensions;
using UnityEngine;

namespace Gameplay
{
	[System.Serializable]
	public class DamageHandler : BaseBehaviour, IDamageHandler
	{
		/// <summary>
		/// Each handling method returns the final result, or None when it could not act, which
		/// leaves the damage unhandled.
		/// </summary>
		private delegate DamageHandleResult HandlingMethod(PPRHD_Damage damage);
		
		public DamageHandlerConfig Config;
		
		private PPRHD_Health_Base _health;
		private AIAgent _agent;
		private bool _isPlayer;
		
		private Dictionary<DamageHandleResult, HandlingMethod> _handlingMethods;
		
		protected override void Construct()
		{
			base.Construct();
			_health = GetComponent<PPRHD_Health_Base>();
			// Player status comes from the concrete type of this object's health component, not
			// from anything on the damage.
			_isPlayer = _health is PPRHD_Player_Health;
			_agent = GetComponent<AIAgent>();
			
			_handlingMethods = new Dictionary<DamageHandleResult, HandlingMethod>()
			{
				{DamageHandleResult.Reflected, Reflect},
				{DamageHandleResult.Avoided, Avoid}
			};
			// Config is replaced by the health component's config, so any value serialized on this
			// component is overwritten here.
			Config = _health.DamageHandlerConfig;
		}
		
		public bool TryHandle(PPRHD_Damage damage)
		{
			if (damage.IsIgnored)
				return false;
				
			var result = DamageHandleResult.None;
			// Only hits from a non-player to the player, or from the player to a non-player, reach
			// the character hooks; other hits go straight to the config.
			if (_isPlayer && !damage.AttackerIsPlayer)
				Character.Current.TryHandleDamageToPlayer(damage, out result);
			else if (!_isPlayer && damage.AttackerIsPlayer)
				Character.Current.TryHandleDamageFromPlayer(_health, damage, out result);
			
			if (result == DamageHandleResult.None)
			{
				result = Config.GetHandleResult(damage.DamageType);
				// Armor-stripping damage cancels reflection and avoidance, but an Ignored result
				// still stands.
				if (damage.StripsArmor && result is DamageHandleResult.Reflected or DamageHandleResult.Avoided)
					result = DamageHandleResult.None;
				// Ignored and None have no entry in the table, so they pass through unchanged and
				// Ignored still counts as handled.
				result = _handlingMethods.TryGetValue(result, out var method)
					? method.Invoke(damage)
					: result;
			}
			
			if (result != DamageHandleResult.None)
				damage.OnHandled(result);
			
			return result != DamageHandleResult.None;
		}
		
		private DamageHandleResult Reflect(PPRHD_Damage damage)
		{
			// The direction is computed before the branches, so every reflection path receives the
			// same vector.
			var reflectionDirection = GetReflectionDirection(damage);
			if (damage.UsedProjectile)
				damage.UsedProjectile.Reflect(reflectionDirection);
			else if (damage.UsedWeapon)
				damage.UsedWeapon.OnReflected(damage, reflectionDirection, _health);
			else if (damage.DamageType == PPRHD_damage_type.ExplosionDetonation
			         && damage.Attacker.TryGetComponent(out GrenadeProjectile projectile))
				projectile.Reflect(reflectionDirection);
			else
				Debug.LogError("Damage can't be reflected properly");
			
			#region Effects
			
			// Animation, sound and particles play only for AI agents; without an agent the
			// reflection still happens with no effects.
			if (_agent != null)
			{
				_agent.Animator.Play("Reflect");
				GameSounds.Instance.PlayOneShot(Sfx.Player_PickupArmor, transform.position);

				PPRHD_VFX_tools.SpawnParticles
				(
					PPRHD_VFX_tools.Data.ShieldBlock,
					damage.HitPosition + damage.HitDirection * 0.1f
				);
				PPRHD_VFX_tools.SpawnParticles
				(
					PPRHD_VFX_tools.Data.Spawn,
					damage.HitPosition + damage.HitDirection * 0.1f
				);
			}
			
			#endregion
			
			return DamageHandleResult.Reflected;
		}
		
		private DamageHandleResult Avoid(PPRHD_Damage damage)
		{
			// Without an agent there is no state to switch into, so returning None lets the damage
			// be applied normally.
			if (!_agent)
			{
				Debug.LogError($"Damage avoidance is not supported for {name}", _health);
				return DamageHandleResult.None;
			}
			
			var avoidState = _agent.GetState<DamageAvoidState>();
			if (avoidState == null)
			{
				Debug.LogError($"Agent {name} does not have DamageAvoid state", _agent);
				return DamageHandleResult.None;
			}
			
			// Avoidance is deferred: the state only sees this flag on its next trigger check,
			// while the hit already counts as handled.
			avoidState.AvoidOnNextTriggerCheck = true;
			return DamageHandleResult.Avoided;
		}

		private Vector3 GetReflectionDirection(PPRHD_Damage damage)
		{
			// Ten radial directions spread over 180 degrees around the handler's current rotation
			// serve as candidates.
			var possibleDirections = PPRHD_static_tools.GetRadialDirections
				(10, transform.rotation, 180f);
			// One candidate is chosen at random, takes the vertical component of the hit direction
			// and is then normalized.
			return possibleDirections
					.GetRandomItem()
					.WithY(damage.HitDirection.y)
					.normalized;
		}
	}
}
