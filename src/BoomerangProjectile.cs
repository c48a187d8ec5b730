/*
 * Drives a thrown boomerang that spins, hovers on a damped spring above the ground and bounces off
 * walls at a fixed speed. LaunchPrj gives the launch impulse. FixedUpdate stores the velocity and
 * applies the hover force. Trigger contacts deal damage once per health object until the cooldown
 * timer clears the hit list. Once livingTime runs out, the next trigger or collision contact calls
 * Die, which spawns an explosion and destroys the object.
 */
using System.Collections.Generic;
using Extensions;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using Zenject;

public class BoomerangProjectile : MonoBehaviour
{
	[Header("Boomerang")]
	public float Damage = 15f;
	public float livingTime = 8f;
	/// <summary>
	/// Set by Update when livingTime reaches zero. It is only acted on in the contact handlers, so
	/// an expired boomerang keeps flying until it touches something.
	/// </summary>
	private bool canDie;
	public LayerMask stuckMask;
	public LayerMask damageHitMask;
	[Header("Hover Settings")]
	public float targetHoverHeight = 2f;
	public float rideSpringStrength = 500f;
	public float rideSpringDamp = 50f;
	[Inject]
	private PPRHD_player_locomotion_rb _player;
	/// <summary>
	/// Health objects already damaged, so one pass through a multi-collider enemy hits it only
	/// once.
	/// </summary>
	private List<PPRHD_Entity_Health> _collidedHealths = new List<PPRHD_Entity_Health>();
	public Rigidbody rb;
	public Transform spinyBoi;
	private Vector3 _rotationDirection;
	private ManualTimer collidedHealthCooldown;
	/// <summary>
	/// Velocity saved before the physics step, so the bounce in OnCollisionEnter uses the motion
	/// from before contact.
	/// </summary>
	private Vector3 _velocityPre;

	private void Awake()
	{
		collidedHealthCooldown = new ManualTimer(0.5f);
	}

	public void LaunchPrj()
	{
		// Needs the injected player. The impulse of 50 follows the camera's forward direction.
		rb.AddForce(_player.PlayerCamera.transform.forward * 50f, ForceMode.Impulse);
	}

	private void Update()
	{
		livingTime -= Time.deltaTime;
		if (livingTime <= 0f)
		{
			canDie = true;
		}
		collidedHealthCooldown.Update(forward: true);
		// When the timer reports finished, the hit list is emptied and the same targets can be
		// damaged again.
		if (collidedHealthCooldown.IsFinished.Value)
		{
			_collidedHealths.Clear();
		}
		if ((bool)spinyBoi)
		{
			spinyBoi.Rotate(Vector3.up, 10f, Space.Self);
		}
	}

	private void SpringHover()
	{
		Vector3 vector = -Vector3.up;
		// The ray reaches twice the hover height on the Default layer. With no ground in that
		// range, no hover force is applied.
		if (!EasyRaycastVisualizer3D.Raycast(base.transform.position, vector, out var hitInfo, targetHoverHeight * 2f, LayerMask.GetMask("Default")))
		{
			return;
		}
		Vector3 linearVelocity = rb.linearVelocity;
		Vector3 linearVelocity2 = ((hitInfo.rigidbody != null) ? hitInfo.rigidbody.linearVelocity : Vector3.zero);
		float num = Vector3.Dot(vector, linearVelocity);
		float num2 = Vector3.Dot(vector, linearVelocity2);
		// Closing speed along the downward axis, relative to the body that was hit, so hovering
		// over a moving rigidbody damps against its motion.
		float num3 = num - num2;
		float distance = hitInfo.distance;
		// The spring term is damped by the closing speed. Example: distance 1.5, target 2,
		// strength 500, no motion gives (1.5-2)*500 = -250, which times the downward vector is 250
		// upward.
		float num4 = (distance - targetHoverHeight) * rideSpringStrength - num3 * rideSpringDamp;
		if (!(distance >= targetHoverHeight + Mathf.Abs(num4)))
		{
			// Applied as an acceleration, so the force ignores the boomerang's mass.
			rb.AddForceAtPosition(vector * num4, hitInfo.point, ForceMode.Acceleration);
		}
	}

	private void FixedUpdate()
	{
		_velocityPre = rb.linearVelocity;
		SpringHover();
	}

	private void OnTriggerEnter(Collider other)
	{
		// Ignores colliders whose layer bit is not set in damageHitMask.
		if ((damageHitMask.value & (1 << other.gameObject.layer)) == 0)
		{
			return;
		}
		if (other.TryGetComponentInParent<PPRHD_Entity_Health>(out var component))
		{
			if (_collidedHealths.Contains(component))
			{
				return;
			}
			_collidedHealths.Add(component);
			if (component is PPRHD_AI_Health)
			{
				PPRHD_AI_Health pPRHD_AI_Health = (PPRHD_AI_Health)component;
				// Throwable enemies are put in the Fall state, lifted one unit, have their
				// velocity zeroed and get an upward impulse of 10 plus a torque of 30. Other
				// enemies get the boomerang snapped to their position and parented to them.
				if (pPRHD_AI_Health.trowableOnSlide)
				{
					pPRHD_AI_Health.OnThrownInAir?.Dispatch();
					pPRHD_AI_Health.Agent.RunState(PPRHD_AI_State.Fall);
					pPRHD_AI_Health.Agent.Transform.position += Vector3.up;
					pPRHD_AI_Health.Agent.Rigidbody.linearVelocity = Vector3.zero;
					pPRHD_AI_Health.Agent.Rigidbody.AddForce(Vector3.up * 10f, ForceMode.Impulse);
					pPRHD_AI_Health.Agent.Rigidbody.AddTorque(pPRHD_AI_Health.rb.transform.right * 20f * 1.5f, ForceMode.Impulse);
				}
				else
				{
					base.transform.position = pPRHD_AI_Health.transform.position;
					base.transform.rotation = Quaternion.identity;
					base.transform.parent = pPRHD_AI_Health.transform;
				}
			}
			DamageUpdate(other, component, spawnAmmo: true);
		}
		// Reached even when no health component was found, as long as the layer matched.
		if (canDie)
		{
			Die();
		}
	}

	private void DamageUpdate(Collider other, PPRHD_Entity_Health entityHealth, bool spawnAmmo = false)
	{
		PPRHD_Damage pPRHD_Damage = new PPRHD_Damage();
		pPRHD_Damage.DamageAmount = Damage;
		pPRHD_Damage.DamageType = PPRHD_damage_type.Scissors;
		pPRHD_Damage.HitCollider = other;
		// The hit position is the collider point closest to the boomerang's centre.
		pPRHD_Damage.HitPosition = other.ClosestPoint(base.transform.position);
		pPRHD_Damage.Attacker = _player.gameObject;
		entityHealth.Damage(pPRHD_Damage);
	}

	private void OnCollisionEnter(Collision other)
	{
		float num = 60f;
		Vector3 vector = _velocityPre.WithY(0f);
		Vector3 normal = other.contacts[0].normal;
		Vector3 vector2 = Vector3.Reflect(vector, normal);
		// Past 90 degrees the reflection is turned at most a quarter turn away from the incoming
		// direction. A maxMagnitudeDelta of 0 keeps the incoming length, and only the direction is
		// used afterwards.
		if (Vector3.Angle(vector, vector2) > 90f)
		{
			vector2 = Vector3.RotateTowards(vector, vector2, Mathf.PI / 2f, 0f);
		}
		// Every bounce leaves at exactly 60 units per second, whatever the impact speed.
		rb.linearVelocity = vector2.normalized * num;
		if (canDie)
		{
			Die();
		}
	}

	public void Die()
	{
		// Cleared first because Destroy takes effect at the end of the frame. Another contact in
		// the same frame would otherwise spawn a second explosion.
		canDie = false;
		Singleton<PPRHD_Game>.Instance.SpawnExplosion(AutoDetonate: true, base.transform.position, _player.gameObject, PPRHD_Explosion.PPRHD_ExplosionScale.medium, 10f, 50f, 50f);
		Object.Destroy(base.gameObject);
	}
}
