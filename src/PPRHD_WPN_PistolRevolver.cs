/*
 * Fires the revolver's charged shot. FireAction2 only proceeds when the pistol perk level is above
 * zero and no shot is in progress, then sets the fired flag. ShootSuperAttack picks a target by
 * casting along the camera and spawns a projectile locked on it, then plays the animation, sound,
 * recoil, camera shake and shell effects. A timer registered at shot time clears the fired flag,
 * unless fire rate follows the animation.
 */
using CameraShake;
using DALDELOR;
using Extensions;
using DALDELOR.Scripts;
using Characters.Stats;

using UnityEngine;
using UnityTimer;

public class PPRHD_WPN_PistolRevolver : PPRHD_WPN_Shootable
{
	[Header("REVOLVER")]
	[Tooltip("Радиус выбора цели в момент выстрела: насколько далеко от прицела враг ещё считается целью")]
	public float superAttackTargetRadius = 0.6f;
	[Tooltip("Радиус, в котором снаряд в полёте засчитывает попадание по выбранной цели. На бегу умножается на 1.3")]
	public float superAttackAimHelpRadius = 2;
	public int superAttackAmmoCost = 5;
	public GameObject superProjectile;

	protected override void OnEnable()
	{
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	//Заряженный выстрел
	protected override void FireAction2()
	{
		// A perk level of zero or below leaves the charged shot unavailable.
		if (StatType.Weapon_Pistol_Fire2_Perk.Level() <= 0)
			return;

		if (fired)
			return;

		fired = true;
		ShootSuperAttack();
		TryApplyRecoilForFire2();
	}

	//верно для обычных выстрелов, но не для магнума
	protected override bool CanBeCritical() => false;

	private void ShootSuperAttack()
	{
		// Captured before the timer so the callback clears the side that fired, even if ActiveSide
		// changes during the wait.
		PPRHD_WPN_Base.Side side = ActiveSide;
		if (!fireRateDependsOnAnimation)
		{
			Timer.Register(BoostedWait(2f), () =>
			{
				SetFired(side, false);
				OnFireEnded?.Dispatch();
			});
		}

		//Ищем цель в центре камеры, знак стреляет в прицел, а не в упор
		Transform target = FindSuperAttackTarget(out Vector3 direction);

		var p = SpawnProjectile(direction, superProjectile);
		p.whatToCollide = whatToCollide;
		p.whatToCollideAimHelp = whatToCollideAimHelp;
		p.LockAimHelpOn(target);
		p.AimHelpRadius = superAttackAimHelpRadius;
		// Set directly on the projectile, so the charged shot can crit even though CanBeCritical
		// returns false.
		p.canBeCritical = true;
		p.damageAmount = 80;
		p.speed = 150;

		_animator.SetTrigger("SuperFire");
		PlayMuzzle();

		//Звук
		GameSounds.Instance.PlayOneShot("event:/SFX/Weapons/PistolSuperShot");

		//Отдача
		recoil(recoilX, recoilY, recoilZ, kickBackZ * 2f);
		BounceShake.Params p2 = new BounceShake.Params(recoilShakeParamsBounce);
		p2.rotationStrength = p2.rotationStrength * 2;
		CameraShaker.Shake(new BounceShake(p2));

		//гильз сразу 5
		for (int i = 0; i < 5; i++)
		{
			EjectShell(Shell, Vector3.zero, shellForce);
		}

		NotifyNearbyEnemies(transform.position);
	}

	/// <summary>Луч вдоль прицела, первая стена останавливает выстрел</summary>
	private Transform FindSuperAttackTarget(out Vector3 direction)
	{
		Transform head = PPRHD_player_camera.Instance.transform;
		direction = head.forward;

		// On a miss, direction stays the camera forward and no target is returned.
		if (!TryRaycast(head.position, direction, out RaycastHit hit, superAttackTargetRadius))
			return null;

		// Re-aims from the camera to the exact point the cast touched, so the projectile heads
		// where the crosshair met geometry or an enemy.
		direction = (hit.point - head.position).normalized;

		//Не попали по врагу – снаряд летит без замка
		if (!hit.collider.TryGetComponentInParent(out PPRHD_Health_Base health, false))
			return null;

		return health.transform;
	}
}
