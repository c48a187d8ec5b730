/*
 * Static helpers for gore decals, hit particles, enemy spawn effects and bullet tracers. Prefabs
 * come from a visual-effects data asset, and decals are handed to the gore manager singleton.
 * SpawnParticlesAuto picks a prefab and passes it through the Vector3 overload to the RaycastHit
 * overload, which spawns and places the effect.
 */
using UnityEngine;
using Zenject;

using Assets.Scripts.Utils;
using DALDELOR.Scripts.ToolsEngine;

internal class PPRHD_VFX_tools : MonoBehaviour
{
	/// <summary>
	/// The static methods do not use this field; they reach the pool through Pool.Instance.
	/// </summary>
	[Inject] Pool _pool;

	private static PPRHD_VisualEffectsData _data;
	public static PPRHD_VisualEffectsData Data
	{
		// The asset is loaded from Resources on the first get and kept in the static field for all
		// later calls.
		get
		{
			if (_data == null)
			{
				_data = Resources.Load<PPRHD_VisualEffectsData>("PPRHD/PPRHD_VisualEffectsData");
			}
			return _data;
		}
	}

	#region Decals
	public static GameObject PrintDecal(GameObject decal, Vector3 position, Vector3 normal, float scale = 1, bool constantScale = false)
	{
		return Singleton<PPRHD_GoreManager>.Instance.PrintDecal(decal, position, normal, scale, constantScale);
    }

	/// <summary>
	/// A normal counts as floor or ceiling when its dot product with up or down is above 0.5, i.e.
	/// when its y is above 0.5 or below -0.5. For example, (0.8, 0.6, 0) picks a floor decal and
	/// (0.9, 0.44, 0) picks a wall decal.
	/// </summary>
	public static GameObject PrintBloodDecal (Vector3 position, Vector3 normal, float scale = 1, bool constantScale = false)
	{
		GameObject decal = null;
		//decal = floor
		if(Vector3.Dot(Vector3.up, normal) > 0.5f || Vector3.Dot(Vector3.down, normal) > 0.5f)
			decal = RandomUtil.NextItem(Data.BloodDecalsFloorAndCeiling);
		//decal = wall
		else
			decal = RandomUtil.NextItem(Data.BloodDecalsWall);

        return Singleton<PPRHD_GoreManager>.Instance.PrintDecal(decal, position, normal, scale, constantScale);
	}

	public static GameObject PrintBloodDecalSpray(Vector3 position, Vector3 normal, float scale = 1, bool constantScale = false)
	{
		GameObject decal = null;

		decal = RandomUtil.NextItem(Data.BloodDecalsSpray);

		return Singleton<PPRHD_GoreManager>.Instance.PrintDecal(decal, position, normal, scale, constantScale);
	}

	public static GameObject PrintBloodDecalBigStain(Vector3 position, Vector3 normal, float scale, bool constantScale = false)
	{
		GameObject decal = null;

		decal = RandomUtil.NextItem(Data.BloodDecalsBigStain);

		return Singleton<PPRHD_GoreManager>.Instance.PrintDecal(decal, position, normal, scale, constantScale);
	}
	#endregion

	#region Particles
	public static GameObject SpawnParticles(GameObject particles, RaycastHit raycastHit, float scale = 1)
	{
		GameObject particleObject = null;
		// Prefabs with a PoolEntry are taken from the pool and others are instantiated. Either way
		// the object sits 0.1 units out along the normal, with its forward axis turned to face
		// along the normal.
		if(particles.TryGetComponent<PoolEntry>(out _))
		{
			particleObject = Pool.Instance.Spawn(particles, raycastHit.point + raycastHit.normal * 0.1f, Quaternion.FromToRotation(Vector3.forward, raycastHit.normal));
		}
		else
		{
			particleObject = GameObject.Instantiate(particles, raycastHit.point + raycastHit.normal * 0.1f, Quaternion.FromToRotation(Vector3.forward, raycastHit.normal));
		}
		// Spins the effect about the normal by a whole-degree angle from 0 to 269, because the
		// integer Range excludes its upper bound.
		particleObject.transform.RotateAround(raycastHit.point, raycastHit.normal, Random.Range(0, 270));
		particleObject.transform.localScale *= scale;
		return particleObject;
	}
	/// <summary>
	/// Chooses the prefab in three passes: SmokePuff by default, then by hit material when a health
	/// component exists, then by damage type. Can return null, since a ShotgunPellet hit spawns
	/// nothing 90 percent of the time.
	/// </summary>
	public static GameObject SpawnParticlesAuto(PPRHD_Damage damage, PPRHD_Entity_Health damagedHealth, float scale = 1)
	{
		var writeIntoLabel = false;
		var scal = scale;

		if(damagedHealth is PPRHD_AI_Health aiHealth)
		{
			// An AI hit while falling or stunned has a 50 percent chance to draw blood on the
			// player's screen, and flesh hits on it use the medium blood effect.
			if (aiHealth && (aiHealth.Agent.CurrentState == PPRHD_AI_State.Fall || aiHealth.Agent.CurrentState == PPRHD_AI_State.Stun))
			{

				float chance = 50;
				writeIntoLabel = true;

				if (RandomUtil.GetChance(chance))
				{
					Singleton<PPRHD_player_feedback>.Instance.DrawBloodOnScreen();
				}
			}
		}


		
		var p = Data.SmokePuff;
		if (damagedHealth) //PPRHD_Entity_Health
		{
			switch (damagedHealth.MyHitMaterial)
			{
				case PPRHD_Entity_Health.PPRHD_hit_material.Paper:
					p = Data.ParticlesPaperHit;

				break;
				case PPRHD_Entity_Health.PPRHD_hit_material.Flesh:
					if(!writeIntoLabel)
						p = Data.ParticlesBloodHit;
					else
						p = Data.ParticlesBloodHitMedium;

				break;
				case PPRHD_Entity_Health.PPRHD_hit_material.Metal:
					p = Data.ParticlesMetalHit;

				break;
				case PPRHD_Entity_Health.PPRHD_hit_material.Dirt:
					p = Data.SmokePuff;

				break;

			}
		}

		switch (damage.DamageType)
		{
			case PPRHD_damage_type.HighImpactForce:
			break;
			case PPRHD_damage_type.BulletGeneric:
			break;
			case PPRHD_damage_type.Explosion:
			break;
			case PPRHD_damage_type.Fire:
			break;
			case PPRHD_damage_type.PlayerMelee:
			break;
			case PPRHD_damage_type.Lazer:
				// A laser hit on flesh replaces the material's choice with the big blood effect;
				// the other listed damage types keep it.
				if (damagedHealth != null && damagedHealth.MyHitMaterial == PPRHD_Entity_Health.PPRHD_hit_material.Flesh)
				{
					p = Data.ParticlesBloodHitBig;
				}
			break;
			case PPRHD_damage_type.Eraser:
			break;
			case PPRHD_damage_type.ExplosionDetonation:
			break;
			case PPRHD_damage_type.KickedObjectImpact:
			break;
			case PPRHD_damage_type.WallHit:
			break;
			case PPRHD_damage_type.ShotgunPellet:
				if (RandomUtil.GetChance(90))
				{
					return null;
				}
			break;
		}




        // The hit direction is used as the surface normal.
        return SpawnParticles(p, damage.HitPosition, damage.HitDirection, scal);
	}

	public static GameObject SpawnParticles(GameObject particles, Vector3 position, Vector3? normal = null, float scale = 1)
	{
		// A null normal falls back to up.
		var hit = new RaycastHit() {
			point = position,
			normal = normal ?? Vector3.up,
		};

		return SpawnParticles(particles, hit, scale);
	}

	public static GameObject SpawnEnemySpawnVfx (AI.Agents.IAgent agent)
	{
		return SpawnParticles(Data.SpawnLong, agent.Position, Vector3.up, GetSpawnVfxScale(agent));
    }

	public static float GetSpawnVfxScale(AI.Agents.IAgent agent)
	{
		// Height is the vertical gap from the agent's position to its center. Below 0.05 the scale
		// is 1; otherwise the height is divided by a 1-unit reference and clamped to 0.5–4. For
		// example, 1.8 gives 1.8, 0.3 gives 0.5 and 6 gives 4.
		float agentHeight = agent.CenterPosition.y - agent.Position.y;

		if(agentHeight < 0.05f)
		{
			// Agent should not have height 0
			return 1;
		}

		return Mathf.Clamp(
			agentHeight / SpawnVfxReferenceCenterHeight,
			SpawnVfxMinScale,
			SpawnVfxMaxScale);
	}

	private const float SpawnVfxReferenceCenterHeight = 1f;
	private const float SpawnVfxMinScale = 0.5f;
	private const float SpawnVfxMaxScale = 4f;


	/// <summary>
	/// Always spawns BulletTrace through the pool, with no PoolEntry check, then starts its fade
	/// and stretches its line between the two points.
	/// </summary>
	public static GameObject SpawnTracer(Vector3 point1, Vector3 point2)
	{
		var t = Pool.Instance.Spawn(Data.BulletTrace, Vector3.zero, Quaternion.identity);
		t.GetComponent<PPRHD_Tracer>().StartFading();
		var l = t.GetComponent<LineRenderer>();
		l.SetPosition(0, point1);
		l.SetPosition(1, point2);
		return t;
	}
	public static GameObject SpawnTracer(Vector3 point1, Vector3 point2, GameObject tracerPrefab)
	{
		GameObject tracerObject = null;
		if (tracerPrefab.TryGetComponent<PoolEntry>(out _))
		{
			tracerObject = Pool.Instance.Spawn(tracerPrefab, Vector3.zero, Quaternion.identity);
		}
		else
		{
			tracerObject = GameObject.Instantiate(tracerPrefab, Vector3.zero, Quaternion.identity);
		}
		tracerObject.GetComponent<PPRHD_Tracer>().StartFading();
		var lineRenderer = tracerObject.GetComponent<LineRenderer>();
		lineRenderer.SetPosition(0, point1);
		lineRenderer.SetPosition(1, point2);
		return tracerObject;
	}

	static GameObject Instantiate(GameObject particles, Vector3 position, Quaternion rotation)
	{
		return GameObject.Instantiate(particles, position, rotation);
	}
	#endregion
}
