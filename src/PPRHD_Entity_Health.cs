/*
 * Gives a damageable entity its hit feedback and decides what it leaves behind when it dies.
 * Construct records the original graphics scale, subscribes PlayerFeedback to OnDamaged and, if
 * enabled, subscribes SpawnDeathWave to OnDied. PlayerFeedback plays a scale pop and writes a
 * damage value to shaders. Die runs the base death logic and then DeathEnd, which reads lastDamage
 * to choose between a gore pack from the damage-type outcome list and gibs, then destroys the
 * object. SpawnGibs raises the static OnGibbed event, and the corpse paths can pin a corpse and
 * attach blood or smoke particles to it.
 */
using Assets.Scripts.Utils;
using Extensions;
using Febucci.UI.Core.Parsing;
using Febucci.UI.Effects;
using KinematicCharacterController;
using NaughtyAttributes;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using ToolsEngine = DALDELOR.Scripts.ToolsEngine;



/// <summary>
/// Entity health with hit feedback, gib and gore spawning, and an optional radial death wave.
/// </summary>
public class PPRHD_Entity_Health : PPRHD_Health_Base
{
  [Header("Entity")]
  public bool MeleeDealsZeroDamage;
  public float PushPlayerBackForceOnMelee;
  public float PushPlayerBackControlDisableTime = 1f;

  [Header("Entity Feedback")]
  public PPRHD_Entity_Health.PPRHD_hit_material MyHitMaterial;
  public List<Renderer> MeshesToFlashOnHit = new List<Renderer>(); // list of meshes that flash on hit
  [FormerlySerializedAs("neshesToShowDamage")]
  public List<Renderer> meshesToShowDamage = new List<Renderer>(); // list of meshes for shader damage amount (scratches)
  public bool CanHaveDecalsOnMe = true; // will toggle special decals on the entity
  public float FlashAmount = 0.1f;
  /// <summary>
  /// Left at exactly (1,1,1), this turns the scale pop off. Shotgun pellets double it, so 1.2
  /// becomes 2.4 on every axis.
  /// </summary>
  public Vector3 GraphicsScaleOnHit = new Vector3(1f, 1f, 1f);
  public float ReturnScaleSpeed = 10f; // how fast returns after getting damage (graphics obj only)
  public Transform Graphics; // the visus obj to scale
  /// <summary>
  /// Captured once in Construct. ReturnScaleCoroutine always eases back to this value.
  /// </summary>
  private Vector3 ogScale = Vector3.one;

  [Header("DeathWave")]
  public bool SpawnDeathWaveOnDeath = false; // will spawn radial dmg wave hitting all nearby ai_agents
  public float DeathWaveOnDeathRadius = 6f;
  public float DeathWaveOnDeathSpeed = 15f;
  public List<PPRHD_damage_type> DoNotSpawnDeathWaveOnTheseDamageType = new List<PPRHD_damage_type>();

  /// <summary>
  /// A null list gives gibs only for Flesh. An empty outcome list always gives gibs. Otherwise a
  /// gore pack is tried first and gibs are the fallback.
  /// </summary>
  public MELDEVO_DamageTypeOutcomes DamageTypeOutcomesList;
  [Header("DeathEffects")]
  public float DecalAndParticlesScale = 1f;

  [Header("PencilErasingHealMod")]
  public float healingMp = 1f;

  /// <summary>
  /// Static, so one subscription hears every entity that gets gibbed, together with the damage that
  /// caused it.
  /// </summary>
  public static event Action<PPRHD_Entity_Health, PPRHD_Damage> OnGibbed;

  private List<Material> materialsToFlashOnHit = new List<Material>();
  /// <summary>
  /// Holds the running scale-return so a new hit can stop it. That way only one easing drives
  /// Graphics at a time.
  /// </summary>
  private Coroutine returnScaleCoroutine;
  protected override void Construct()
  {
    base.Construct();
    // With no separate graphics object, the entity's own transform gets scaled.
    if (Graphics == null)
    {
      Graphics = base.transform;
    }
    ogScale = Graphics.localScale;
    OnDamaged.AddListener(PlayerFeedback);
    if (SpawnDeathWaveOnDeath)
    {
      OnDied.AddListener(SpawnDeathWave);
    }

  }

  /// <summary>
  /// Starts at the hit scale and eases toward the original scale. Each frame closes deltaTime * speed of
  /// the gap, so speed 10 at 60 fps closes about 17% per frame.
  /// </summary>
  private IEnumerator ReturnScaleCoroutine(Vector3 scale)
  {
    Graphics.localScale = scale;
    // Unity's Vector3 inequality uses a small tolerance, so the loop ends once the scale is close
    // enough. If deltaTime * speed reaches 1, Lerp snaps straight to the target.
    while (Graphics.localScale != ogScale)
    {
      Graphics.localScale = Vector3.Lerp(Graphics.localScale, ogScale, Time.deltaTime * ReturnScaleSpeed);
      yield return null;
    }

    if (returnScaleCoroutine != null)
    {
      StopCoroutine(returnScaleCoroutine);
    }
  }
  public void PlayerFeedback(PPRHD_Damage pprhdDamage)
  {
    // Stopping the previous easing lets each new hit restart the pop from the full hit scale.
    if (returnScaleCoroutine != null)
    {
      StopCoroutine(returnScaleCoroutine);
    }

    var tempScale = GraphicsScaleOnHit;

    if (pprhdDamage.DamageType == PPRHD_damage_type.ShotgunPellet)
    {
      tempScale *= 2f;
    }

    // The test uses the configured scale, not the doubled shotgun value. A (1,1,1) setting
    // therefore never pops, even for pellets.
    if (GraphicsScaleOnHit != Vector3.one)
      returnScaleCoroutine = StartCoroutine(ReturnScaleCoroutine(tempScale));

    foreach (Renderer r in meshesToShowDamage)
    {
      // Lerp clamps, so f is the missing share of health in 0..1. For example, 25 of 100 HP gives
      // 0.75. Reading Renderer.material gives each renderer its own material instance.
      float f = 1f - Mathf.Lerp(0f, 1f, HealthAmount / HealthAmountMax);
      r.material.SetFloat("_DamageAmount", f);
    }
  }

  public void FlashHitMesh(Renderer _renderer, float time, float amount)
  {
    StartCoroutine(FlashHitCoroutine(_renderer, time, amount));
  }

  /// <summary>
  /// Sets flash_amount on every material of the renderer. It then counts elapsed time in 0.01 s
  /// steps until it passes time, and resets the value to 0. Each wait lasts at least one frame, so
  /// at low frame rates the flash runs longer than time.
  /// </summary>
  private IEnumerator FlashHitCoroutine(Renderer _renderer, float time, float amount)
  {
    Material[] materials = _renderer.materials;

    foreach (Material mat in materials)
    {
      mat.SetFloat("flash_amount", amount);
    }

    float time_elapsed = 0f;
    while (time_elapsed <= time)
    {
      yield return new WaitForSeconds(0.01f);
      time_elapsed += 0.01f;
    }


    foreach (Material mat in materials)
    {
      mat.SetFloat("flash_amount", 0f);
    }
  }



  public override void Die(PPRHD_Damage damage)
  {
    // The base runs first so that death state and lastDamage are in place before DeathEnd reads
    // them.
    base.Die(damage);

    DeathEnd();
  }

  protected virtual void DeathEnd()
  {
    // With no outcome list, only Flesh entities leave gibs. Wall hits and explosions throw them
    // along the hit direction, and anything else uses an explosion-style spread.
    if (!DamageTypeOutcomesList)
    {
      if (MyHitMaterial == PPRHD_hit_material.Flesh)
      {
        if (lastDamage.DamageType == PPRHD_damage_type.WallHit || lastDamage.DamageType == PPRHD_damage_type.Explosion)
          SpawnGibs(true);
        else
          SpawnGibs(false);
      }
    }
    else
    {
      if (DamageTypeOutcomesList.DamageTypeOutcomes.Count <= 0)
      {
        if (lastDamage.DamageType == PPRHD_damage_type.WallHit || lastDamage.DamageType == PPRHD_damage_type.Explosion)
          SpawnGibs(true);
        else
          SpawnGibs(false);
      }
      else
      {
        // A failed gore pack falls back to non-directional gibs, so a populated outcome list
        // always leaves something behind.
        if (!SpawnGorePack())
          SpawnGibs(false);
      }
    }

    // The entity is destroyed whatever was spawned.
    if (gameObject != null) Destroy(gameObject);
  }

  /// <returns> True if gorepack was found and spawned, false if not</returns>
  public bool SpawnGorePack(bool burned = false)
  {
    if (!DamageTypeOutcomesList)
      return false;

    List<GameObject> bodyPartGoreList = DamageOutcomeUtils.GetAllBodyPartOutcomes(DamageTypeOutcomesList);

    PPRHD_GoreManager goreManager = ToolsEngine.Singleton<PPRHD_GoreManager>.Instance;
    if (goreManager == null)
    {
      return false;
    }

    GameObject goreCorpsePrefab = bodyPartGoreList.GetRandomItem();
    if (goreCorpsePrefab == null)
      return false;

    // Burned corpses get a white tint, and all other corpses get tintHack.
    var corpse = goreManager.SpawnGorePack(transform, goreCorpsePrefab, lastDamage, burned ? Color.white : tintHack);
    // Every PPRHD_Corpse under the pack is burned. If the pack root has entity health, smoke is
    // attached to it.
    if (corpse && burned)
    {
      var corpses = corpse.GetComponentsInChildren<PPRHD_Corpse>();
      foreach (var c in corpses)
        c.Burn(false);
      if (corpse.TryGetComponent(out PPRHD_Entity_Health entityHealth))
        entityHealth.SpawnBurnSmoke();
    }
    if (corpse)
      OnCorpseSpawned(corpse);

    if (MyHitMaterial == PPRHD_hit_material.Flesh && !burned)
    {
      SpawnBloodDecalsOnSpawnCorpse();
      // Blood particles follow the corpse only when its root has a PPRHD_Corpse. Otherwise they
      // spawn once at the hit point, pointing back against the hit direction.
      if (corpse && corpse.GetComponent<PPRHD_Corpse>())
      {
        var parts = PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHitBigCont,
            GetPointOnCorpse(corpse, lastDamage.HitPosition), lastDamage.HitDirection * -1, DecalAndParticlesScale);
        parts.transform.parent = corpse.transform;

        // The bleed stops after 0.2 to 3 s. On some deaths it stops 60 s later instead.
        float delay = UnityEngine.Random.Range(0.2f, 3f);

        if (RandomUtil.GetChance(25))
        {
          delay += 60;
        }

        var corpseTransform = corpse.transform;
        UnityTimer.Timer.Register(delay, () =>
        {
          // The stop is skipped if the particles or the corpse are gone, or if the particles were
          // reparented in the meantime.
          if (parts && corpseTransform && parts.transform.parent == corpseTransform)
          {
            parts.GetComponent<ParticleSystem>().Stop();
          }
        });
      }
      else
      {
        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHitBig, lastDamage.HitPosition,
                                                   lastDamage.HitDirection * -1, DecalAndParticlesScale);
      }
    }
    return true;
  }

  public void SpawnBurnSmoke()
  {
    var _fxData = PPRHD_VFX_tools.Data;
    // BurnedCorpseSmoke is preferred, and FireSmokeTimed is used when it is not set.
    var particles = PPRHD_VFX_tools.SpawnParticles(_fxData.BurnedCorpseSmoke ? _fxData.BurnedCorpseSmoke : _fxData.FireSmokeTimed, GetMeshesCenter());
    particles.transform.parent = transform;

    // Size is the diagonal of the first collider. Only values above 2 take effect, and the clamp
    // then always gives 2. A 3.5 m diagonal therefore doubles the smoke, and a 1.5 m one leaves it
    // as it is.
    float size = MyColliders.Count > 0 ? MyColliders[0].bounds.size.magnitude : 0f;
    if (size > 2f)
    {
      particles.transform.localScale *= Mathf.Clamp(size, 1f, 2f);
    }
  }

  /// <summary>
  /// Merges the bounds of mesh and skinned-mesh renderers under this object. If there are none, it
  /// falls back to CenterTransform.
  /// </summary>
  private Vector3 GetMeshesCenter()
  {
    bool initialized = false;
    Bounds meshesBounds = default;

    var meshRenderers = GetComponentsInChildren<Renderer>();
    foreach (var meshRenderer in meshRenderers)
    {
      if (meshRenderer is not MeshRenderer && meshRenderer is not SkinnedMeshRenderer)
        continue;

      if (!initialized)
      {
        meshesBounds = meshRenderer.bounds;
        initialized = true;

        continue;
      }

      meshesBounds.Encapsulate(meshRenderer.bounds);
    }

    if (!initialized)
      return CenterTransform.position;

    return meshesBounds.center;
  }

  private void OnCorpseSpawned(GameObject corpse)
  {
    var c = corpse.GetComponentInChildren<PPRHD_Corpse>();
    // Only AI health with pinnableCorpse set hands its stuck clips to the corpse and tries to pin
    // it. It also records the corpse on lastDamage.
    if (this is PPRHD_AI_Health aih && aih.pinnableCorpse && PPRHD_CorpsePin.CanPin(c))
    {
      lastDamage.SpawnedCorpse = c.gameObject; // to show to player that he gibbed it
      MELDEVO_StuckClips.Transfer(transform, c.transform);
      PPRHD_CorpsePin.TryPin(c, lastDamage, transform);
    }
  }

  /// <summary>
  /// A zero hitPosition counts as "no hit point" and yields the corpse centre. With no colliders at
  /// all, the corpse transform position is used.
  /// </summary>
  private static Vector3 GetPointOnCorpse(GameObject corpse, Vector3 hitPosition)
  {
    var colliders = corpse.GetComponentsInChildren<Collider>();
    if (colliders.Length == 0)
      return hitPosition == default ? corpse.transform.position : hitPosition;

    // Syncs transforms so that a freshly spawned and moved corpse reports current collider bounds.
    Physics.SyncTransforms();
    var corpseBounds = colliders[0].bounds;
    foreach (var collider in colliders)
      corpseBounds.Encapsulate(collider.bounds);

    if (hitPosition == default)
      return corpseBounds.center;

    var closestPoint = corpseBounds.center;
    float closestDistance = float.MaxValue;
    foreach (var collider in colliders)
    {
      if (collider.isTrigger)
        continue;

      // Collider.ClosestPoint does not support concave mesh colliders, so those use their bounding
      // box instead. Squared distances are compared, which avoids square roots without changing
      // which point is nearest.
      var point = collider is MeshCollider meshCollider && !meshCollider.convex
          ? collider.bounds.ClosestPoint(hitPosition)
          : collider.ClosestPoint(hitPosition);
      var distance = (point - hitPosition).sqrMagnitude;
      if (distance >= closestDistance)
        continue;

      closestDistance = distance;
      closestPoint = point;
    }

    return closestPoint;
  }

  public void SpawnGibs(bool DirectionForce = false)
  {
    // Raised before anything is spawned, even when no gibs prefab ends up being chosen.
    OnGibbed?.Invoke(this, lastDamage);
    // _tempSpawnPos is the entity's own Transform, not a copy. Setting its position to the
    // collider centre below moves the entity, and the static leftovers then spawn there too.
    var _tempSpawnPos = transform;
    _tempSpawnPos.position = transform.position;

    GameObject gibs;
    if (DamageTypeOutcomesList != null)
    {
      if (DamageTypeOutcomesList.useColliderCenterAsVFXCenter)
      {
        _tempSpawnPos.position = MyColliders[0].bounds.center;
      }

      // define static leftovers which are the same on any outcome
      if (DamageTypeOutcomesList.StaticLeftovers.Count > 0)
      {
        // Leftover prefabs that carry IPoolablePPRHD come from the pool. All others are
        // instantiated unparented.
        foreach (GameObject item in DamageTypeOutcomesList.StaticLeftovers)
        {
          if (item.TryGetComponent(out IPoolablePPRHD _)) //if poolable, pool it
          {
            Pool.Instance.Spawn(item, transform.position, transform.rotation);
          }
          else //if not poolable
          {
            Instantiate(item, transform.position, transform.rotation, null);
          }
        }
      }

      // define gibs
      if (DamageTypeOutcomesList.DefaultGibs.Count > 0)
      {
        gibs = DamageTypeOutcomesList.DefaultGibs.NextItem(); // generic blood_gibs
      }
      else if (MyHitMaterial == PPRHD_hit_material.Flesh)
      {
        gibs = PPRHD_VFX_tools.Data.GibsGeneric; // use default gibs
      }
      else
        gibs = null;
    }
    else
    {
      // With no outcome list, generic gibs are used whatever the hit material.
      gibs = PPRHD_VFX_tools.Data.GibsGeneric; // use default gibs
    }

    if (gibs)
    {
      // give gibs
      if (DirectionForce)
      {
        var g = ToolsEngine.Singleton<PPRHD_GoreManager>.Instance.SpawnGibsDirectionForce(gibs, _tempSpawnPos, lastDamage.HitForce,
                      lastDamage.PositionOfGettingDamage, lastDamage.HitDirection);
        if (g != null)
        {
          // The scale factors multiply together. For example, DecalAndParticlesScale 1.5 with a
          // collider diagonal of 2 gives 3 times the spawned size, before GibsSizeMp.
          g.transform.localScale *= DecalAndParticlesScale;
          if (DamageTypeOutcomesList)
            g.transform.localScale *= DamageTypeOutcomesList.GibsSizeMp;

          if (DamageTypeOutcomesList && DamageTypeOutcomesList.useColliderCenterAsVFXCenter)
          {
            g.transform.localScale *= MyColliders[0].bounds.size.magnitude;
          }
        }
      }
      else
      {
        // On this path GibsSizeMp is handed to the gore manager rather than applied to the
        // returned transform.
        float mp = 1f;
        if (DamageTypeOutcomesList)
          mp = DamageTypeOutcomesList.GibsSizeMp;
        var g = ToolsEngine.Singleton<PPRHD_GoreManager>.Instance.SpawnGibsExplosionForce(gibs, _tempSpawnPos, lastDamage.HitForce,
                      lastDamage.HitPosition, lastDamage.HitForce, 1f, mp);
        if (g != null)
        {
          g.transform.localScale *= DecalAndParticlesScale;
          if (DamageTypeOutcomesList && DamageTypeOutcomesList.useColliderCenterAsVFXCenter)
          {
            g.transform.localScale *= MyColliders[0].bounds.size.magnitude;
          }
        }
      }
    }
  }
  private void SpawnBloodDecalsOnSpawnCorpse()
  {
    // The flow direction is the hit direction with up to ±0.25 of random jitter per axis, cast
    // from one unit above the entity origin.
    Vector3 randomDir = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
    Vector3 flowDir = lastDamage.HitDirection + randomDir * 0.25f;
    Ray r = new Ray(transform.position + Vector3.up, flowDir);
  }

  public virtual void SpawnDeathWave(PPRHD_Damage damage)
  {
    // Listed damage types suppress both the wave and the slowdown.
    if (DoNotSpawnDeathWaveOnTheseDamageType.Contains(damage.DamageType))
    {
      return;
    }

    // The slowdown plays for every kill not made by an AI agent, including damage with no
    // attacker.
    if (!IsFromEnemy(damage))
    {
      ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.slowdown_time(0.2f, 0.5f);
    }

    ToolsEngine.Singleton<PPRHD_Game>.Instance.SpawnDeathWave((transform.position), DeathWaveOnDeathRadius, DeathWaveOnDeathSpeed);
  }

  protected static bool IsFromEnemy(PPRHD_Damage damage)
  {
    // Counts as enemy damage only when there is an attacker object that has an AIAgent component.
    return damage.Attacker && damage.Attacker.GetComponent<AI.Agents.AIAgent>();
  }

  public enum PPRHD_hit_material
  {
    Paper = 0,
    Flesh = 1,
    Metal = 2,
    Dirt = 3,
  }
}
