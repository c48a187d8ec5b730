/*
 * Drives the railgun's charge glow and its piercing beam. Start caches the original and
 * per-renderer materials along with their peak emission, and Update feeds each side's charge into
 * Glow every frame. Mirroring creates a second material pair and spiral particle system for the
 * left gun, and ApplySideParts swaps which spiral is active. FireAShot casts once to find where
 * the beam stops, then sweeps a wider cast up to that point and damages each entity on the way.
 * RailGunSpiral then draws the particle trail to the stop point.
 */
using System;
using System.Collections.Generic;
using DALDELOR;
using Extensions;
using DALDELOR.Scripts;
using UnityEngine;
using UnityTimer;
using Random = UnityEngine.Random;

public class PPRHD_WPN_Railgun : PPRHD_WPN_Shootable
{
	[Header("RAILGUN")]
	public MeshRenderer indicator;
	public SkinnedMeshRenderer mesh;
	/// <summary>
	/// Peak body emission, read from the material in Start; Glow eases up to it as the gun charges.
	/// </summary>
	float targetEmissionIntensity;
	private Material materialInstance;
	private Material _materialInstance2;
	public static readonly int EmissionAmountId = Shader.PropertyToID("_emissionAmount");
	float targetEmissionIntensity2;
	public int particleCount = 100;
	public ParticleSystem particleSystem;
	public float spiralTurns = 5;
	public float spiralRadius = 0.5f;
	public float beamLength = 50f;
	[Tooltip("светящееся пятно на стене, куда упёрся луч, гаснет само")]
	public GameObject hitGlow;

	/// <summary>Исходные материалы тела и полоски заряда</summary>
	public Material BodyMaterial { get; private set; }
	public Material MeterMaterial { get; private set; }

	Material _leftMaterial;
	Material _leftMaterial2;

	/// <summary>Системы частиц спирали правой и левой пушки</summary>
	private ParticleSystem _rightSpiral;
	private ParticleSystem _leftSpiral;

	//Текущая интенсивность свечения тела и полоски для каждой стороны
	private float _rightBodyGlow, _rightMeterGlow, _leftBodyGlow, _leftMeterGlow;

	/// <summary>
	/// These return the values last written by Glow, so they lag the current frame until Update
	/// runs.
	/// </summary>
	public float BodyGlow(bool left) => left ? _leftBodyGlow : _rightBodyGlow;
	public float MeterGlow(bool left) => left ? _leftMeterGlow : _rightMeterGlow;

	protected override void Start()
	{
		base.Start();
		// The shared materials are read before .material is touched, so these keep the original
		// assets while the instanced copies below are what gets animated.
		BodyMaterial = mesh.sharedMaterial;
		MeterMaterial = indicator.sharedMaterial;
		materialInstance = mesh.material;
		_materialInstance2 = indicator.material;

		targetEmissionIntensity = materialInstance.GetFloat(EmissionAmountId);
		targetEmissionIntensity2 = _materialInstance2.GetFloat(EmissionAmountId);
		// Starting at fireRate makes the unmirrored gun read as charged before its first shot;
		// Clamp01 in Update caps the ratio at 1.
		_fireDelayAfterShotTimer = fireRate;
	}

	protected override void Update()
	{
		base.Update();

		//Без парентеда свечение работает как и прежде
		if (LeftSide == null)
		{
			// The single gun takes its charge from the delay timer. For example, a timer of 0.5
			// against a BoostedWait of 1 gives 0.5.
			Glow(materialInstance, _materialInstance2,
				Mathf.Clamp01(_fireDelayAfterShotTimer / BoostedWait(fireRate)), false);
			return;
		}

		Glow(materialInstance, _materialInstance2, Charge(RightSide), false);
		Glow(_leftMaterial, _leftMaterial2, Charge(LeftSide), true);
	}

	/// <summary>Свечение тела и полоски по заряду: без патронов свечение гаснет</summary>
	void Glow(Material body, Material light, float lerpFactor, bool left)
	{
		float bodyGlow = 0f;
		float meterGlow = 0f;
		// With no ammo, both glows are forced to zero whatever the charge.
		if (_hasAmmo)
		{
			// The glow eases from -0.1 at zero charge to the Start-time emission at full charge.
			bodyGlow = Easing.Ease(EaseType.CubicIn, -0.1f, targetEmissionIntensity, lerpFactor);
			meterGlow = Easing.Ease(EaseType.CubicIn, -0.1f, targetEmissionIntensity2, lerpFactor);
		}
		body.SetFloat(EmissionAmountId, bodyGlow);
		light.SetFloat(EmissionAmountId, meterGlow);

		if (left)
		{
			_leftBodyGlow = bodyGlow;
			_leftMeterGlow = meterGlow;
		}
		else
		{
			_rightBodyGlow = bodyGlow;
			_rightMeterGlow = meterGlow;
		}
	}

	/// <summary>Заряд пушки стороны: 0 – разряжена, 1 – готова, без таймера считается готовой</summary>
	private static float Charge(Side side)
	{
		Timer t = side.FireRateTimer;
		// A running timer yields its completed fraction, for example 0.3 seconds into a 1-second
		// timer gives 0.3. A missing or finished timer counts as fully charged.
		return t is { isDone: false } ? t.GetRatioComplete() : 1f;
	}

	protected override void OnMirrorCreated(Side left)
	{
		base.OnMirrorCreated(left);

		//Левое тело – свой материал, чтобы заряд одной пушки не зажигал вторую
		SkinnedMeshRenderer leftMesh = Twin(mesh, left.Root);
		MeshRenderer leftIndicator = Twin(indicator, left.Root);
		// These copies are owned by this class and destroyed in OnMirrorRemoved.
		_leftMaterial = new Material(materialInstance);
		_leftMaterial2 = new Material(_materialInstance2);
		// Twin can hand back the original renderer. The guard keeps the right gun's material from
		// being replaced in that case.
		if (leftMesh != mesh) leftMesh.sharedMaterial = _leftMaterial;
		if (leftIndicator != indicator) leftIndicator.sharedMaterial = _leftMaterial2;

		//Второй спирально-лучевой юнит
		_rightSpiral = particleSystem;
		_leftSpiral = Twin(particleSystem, left.Root);
	}

	protected override void OnMirrorRemoved(Side left)
	{
		base.OnMirrorRemoved(left);
		Destroy(_leftMaterial);
		Destroy(_leftMaterial2);
		_leftMaterial = null;
		_leftMaterial2 = null;
		_leftSpiral = null;
	}

	/// <summary>Перевыбор комплекта стороны переключает спирально-лучевой юнит: к активной правой/левой пушке свой</summary>
	protected override void ApplySideParts(Side side)
	{
		base.ApplySideParts(side);
		if (_rightSpiral != null)
			particleSystem = ReferenceEquals(side, LeftSide) && _leftSpiral != null ? _leftSpiral : _rightSpiral;
	}

	protected override void FireAShot()
	{
		Vector3 localBulletSpread = new Vector3();

		// The horizontal range is widened by fireSpreadAmountMpX. For example, a spread of 0.02
		// with MpX 2 gives r1 in ±0.04 and r2 in ±0.02.
		float spread = fireSpreadAmount * SpreadScale;
		float r1 = Random.Range(-spread * fireSpreadAmountMpX, spread * fireSpreadAmountMpX);
		float r2 = Random.Range(-spread, spread);
		localBulletSpread = new Vector3(r1, r2);

		Vector3 stray = PPRHD_player_camera.Instance.transform.TransformDirection(DoubleBarrelStray());
		Vector3 direction =
			stray +
			PPRHD_player_camera.Instance.transform.forward +
			PPRHD_player_camera.Instance.transform.TransformDirection(localBulletSpread);

		// This thin cast from the gun along its forward vector finds the wall that stops the beam.
		// It ignores the random spread.
		bool hitBullet = Physics.SphereCast(transform.position, 0.01f, transform.forward +
			stray, out RaycastHit hitInfo,
			1000f, (int) whatToCollide);

		if (hitBullet)
		{
			SpawnDecalAndMuzzle(direction, hitInfo);
			//раннеры плюются светящимся пятном на стену
			if (hitGlow && hitInfo.collider.CompareTag("geo"))
				PPRHD_VFX_tools.SpawnParticles(hitGlow, hitInfo, 1);
		}
		else
		{
			// On a miss, the beam end is placed beamLength along the aim direction from the
			// camera.
			hitInfo.point = PPRHD_player_camera.Instance.transform.position + direction.normalized * beamLength;
		}

		//бьём по всем на пути и слоям что проходят

		//railgun thing
		float distance = Vector3.Distance(player.PlayerCamera.transform.position, hitInfo.point);

		RaycastHit[] hitinfoAimHelp = Physics.SphereCastAll(
			new Ray(PPRHD_player_camera.Instance.transform.position, direction),
			aimHelpRadius,
			distance, (int) whatToCollideAimHelp);

		// Each non-ignored hit after the first updates the combo meter. For example, three enemies
		// in line update it twice.
		int chainCounter = 0;


		// Dedupes entities that have several colliders on the path. Hits with no entity health are
		// never deduped.
		HashSet<PPRHD_Entity_Health> damagedL = new();
		foreach (RaycastHit hit in hitinfoAimHelp)
		{
			hit.collider.TryGetComponentInParent(out PPRHD_Entity_Health ceHealth);//узнаём есть ли там хп и просто проверяем на собирание
			if (ceHealth != null && damagedL.Contains(ceHealth))
				continue;

			// If the wall cast missed but the sweep hit something, the decal and muzzle spawn once
			// at the beam end.
			if (!hitBullet)
			{
				SpawnDecalAndMuzzle(direction, hitInfo);
				hitBullet = true;
			}

			var damage = HitscanDamage(hit, PPRHD_damage_type.HighImpactForce);

			if (damage != null)
			{
				// The entity is recorded even when the damage is ignored, so it can't be struck
				// again this shot.
				if (ceHealth != null)
					damagedL.Add(ceHealth);
				if (!damage.IsIgnored)
				{
					chainCounter++;
					if (chainCounter >= 2)
					{
						PPRHD_Game.Instance.UpdateComboMeter(PPRHD_Combos.RailgunLineshot, false);
					}

					PPRHD_VFX_tools.SpawnParticlesAuto(damage, ceHealth, 1);
				}
			}
		}

		RailGunSpiral(hitInfo);
		NotifyNearbyEnemies(transform.position);
	}

	//спиральная мистерия
	private void RailGunSpiral(RaycastHit hit, Vector3? firePointPosition = null)
	{
		Vector3 spawnPos = hit.point;
		// With no override, the trail starts at firePoint.
		Vector3 toSpawn = (spawnPos - (firePointPosition ?? firePoint.position));

		Vector3 directionNormal = toSpawn.normalized;

		float distance = Vector3.Distance(firePointPosition ?? firePoint.position, spawnPos);

		// Clearing wipes the previous shot's trail before the new particles are emitted and
		// repositioned.
		particleSystem.Stop();
		particleSystem.Clear();
		particleSystem.Emit(particleCount);

		var particles = new ParticleSystem.Particle[particleCount];
		int count = particleSystem.GetParticles(particles);

		for (int i = 0; i < count; i++)
		{
			// t runs from 0 at the muzzle to 1 at the stop point. With 100 particles, i = 99 gives
			// t = 1.
			float t = i / (float) (particleCount - 1);

			// With 5 turns, the angle sweeps 10π over the beam.
			float angle = t * spiralTurns * Mathf.PI * 2;
			// The radius tapers linearly to zero, so the spiral closes at the hit point.
			float radius = spiralRadius * (1 - t);

			// The two cross products give axes perpendicular to the beam, and cos/sin around them
			// trace a circle.
			Vector3 randomOffset =
				Mathf.Cos(angle) * Vector3.Cross(directionNormal, Vector3.up).normalized +
				Mathf.Sin(angle) * Vector3.Cross(directionNormal, Vector3.Cross(directionNormal, Vector3.up))
					.normalized;
			randomOffset *= radius;

			Vector3 position = (firePointPosition ?? firePoint.position) + directionNormal * (t * distance) +
			                   randomOffset;

			particles[i].position = position;
			particles[i].startLifetime = 1f;
			particles[i].remainingLifetime = 1f;
		}

		particleSystem.SetParticles(particles, count);
	}
}
