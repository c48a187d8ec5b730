/*
 * An editor-authored asset that gathers effect prefabs, material lists and tuning numbers under
 * Inspector headers, together with a serializable pairing of a material with a footstep category.
 * It holds no logic; other code reads its fields. Field initializers only seed newly created
 * assets, and values saved in an existing asset take precedence over them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Adds a create entry under the given menu path; order 1 sets its position among sibling entries.
/// </summary>
[CreateAssetMenu(fileName = "PPRHD_VisualEffectsData", menuName = "DALDELOR/PPRHD_VisualEffectsData", order = 1)]
public class PPRHD_VisualEffectsData : ScriptableObject
{
    /// <summary>
    /// Header only groups the fields that follow in the Inspector and has no runtime effect.
    /// </summary>
    [Header("UI")]
    public GameObject DeathConfirmationMarker;
    public GameObject CriticalHitVfx;
    public GameObject DoubeDamageParticles;
    public GameObject ShieldBroken;
    /// <summary>
    /// Lets assets saved while this field had its old name load their stored value into
    /// ShieldBlock. Renaming a serialized field without such an attribute drops the stored
    /// reference.
    /// </summary>
    [FormerlySerializedAs("BlockParticles")]
    public GameObject ShieldBlock;//was BlockParticles

    [Header("GENERIC")]
    [FormerlySerializedAs("BulletHitMuzzle")]
    public GameObject PariclesMuzzleHit; //was BulletHitMuzzle
    public GameObject PariclesMuzzleHitAI;
    public GameObject PariclesMuzzleHit_Damaged;
    public GameObject BulletTrace;
    public GameObject RailgunTrace;
    public GameObject Explosion;
    public GameObject PistolShell;
    public GameObject ShotgunShell;


    [Header("PAPER")]
    public GameObject ParticlesPaperHit;
    public GameObject ParticlesErazer;
    public GameObject DuctTapePiecesPlayer;
    public GameObject PencilParticles;
    public GameObject pencilShiled;

    [Header("METAL")]
    public GameObject ParticlesMetalHit;
    public GameObject ParticlesMetalDestroyed;

    [Header("BLOOD")]
    public GameObject ParticlesBloodHit;
    public GameObject ParticlesBloodHitMedium;
    public GameObject ParticlesBloodHitBig;
    public GameObject ParticlesBloodHitBigCont;
    public GameObject CustomBloodHitBig;
    public GameObject ParticlesBloodDrops;
    public GameObject BulletHitDecal;
    public GameObject BulletHitDecal_Blood;
    /// <summary>
    /// These are materials, unlike the GameObject prefab lists that follow. The initializers give
    /// fresh assets empty lists rather than null.
    /// </summary>
    public List<Material> erasableDecals = new List<Material>();

    public List<GameObject> BloodPuddles    = new List<GameObject>();
    public List<GameObject> BloodTears      = new List<GameObject>();
    public List<GameObject> BloodDecalsFloorAndCeiling = new List<GameObject>();
    public List<GameObject> BloodDecalsWall = new List<GameObject>();
    public List<GameObject> BloodDecalsSpray= new List<GameObject>();
    public List<GameObject> BloodDecalsBigStain= new List<GameObject>();
    
    public List<GameObject> UI_BloodOnScreen;

    public GameObject ParticlesBloodSmallDrop;
    public GameObject ParticlesBloodTrail;

    [Header("GORE")]
    
    public GameObject GibsGeneric;
    public GameObject Droplet;
    public GameObject GibsSimpleOrganic;

    [Header("SMOKE")]
    public List<GameObject> SmokeDecalPrefab;
    public GameObject SmokePuff;


    [Header("AI")]
    public MELDEVO_AI_ShotTelegraph ShotTelegraph;
    [Header("Shiny")]

    public GameObject Sparks;
    public GameObject Spawn;
    public GameObject SpawnLong;
    public GameObject corpseHighlight;

    [Header("WEAPON")]
    public GameObject PencilSharpening;
    public GameObject PencilDust;

    [Header("Psyco")]

    public GameObject FliesPsyco;


    [Header("Electic")]
    public GameObject ElectricSparkOnce;
    public GameObject ElectricSparkOnce_Light;

    [Header("Fire")]
    public GameObject FireStatusEffect;
    public GameObject StatusEffectFireEnd;
    public GameObject FireSmokeTimed;

    public GameObject FireStatusEffect_Player;
    public GameObject FireStatusEffect_PlayerLight;

    public float FireStatusEffect_PlayerForwardOffset = 0.5f;
    public GameObject FireExtinguish_Player;
    public Vector3 FireExtinguish_PlayerOffset = new Vector3(0f, -0.3f, 0.6f);
    public float FireExtinguish_ThirdPersonScale = 2f;
    public float FireExtinguish_ThirdPersonTowardCamera = 0.4f;

    public float FireExtinguish_ThirdPersonParticleSize = 2f;

    public float FireExtinguish_ThirdPersonPerMeter = 2f;

    public float FireExtinguish_ThirdPersonInheritVelocity = 0.5f;

    /// <summary>
    /// A non-uniform default: y is 0.3335 against 0.25 for x and z, about a third taller.
    /// </summary>
    public Vector3 FireStatusEffect_ThirdPersonScale = new Vector3(0.25f, 0.3335f, 0.25f);

    public float FireStatusEffect_ThirdPersonShrinkTime = 0.2f;

    [Header("LavaHACK")]
    public StatusEffectPreset lava;

    [Header("Explosion")]
    public GameObject GrenadeExplosion;

    [Header("Heal")]
    public GameObject HealParticles;

    [Header("Footstep")]
    public List<Material> HitConveyorbeltMaterials = new List<Material>();
    public List<Material> HitGravelMaterials = new List<Material>();
    public List<Material> HitMetalHollowMaterials = new List<Material>();
    public List<Material> HitMetalSolidMaterials = new List<Material>();
    public List<Material> HitWetMaterials = new List<Material>();

    public Material BurnedCorpseMaterial;
    public GameObject BurnedCorpseSmoke;

    public List<Material> BurnedCorpseKeepMaterials = new List<Material>();

    public float BurnedCorpseCoolTime = 45f;
}

/// <summary>
/// Marked Serializable so that instances, and lists of them, show and save in the Inspector when
/// they are used as fields.
/// </summary>
[Serializable]
public class FootstepMaterial
{
    public Material material;
    public FootstepType footstepType;

    /// <summary>
    /// Unity stores enum fields as their integer value, so inserting or reordering members shifts
    /// the meaning of saved data. Basic comes first, so it is 0 and the default for a new entry.
    /// </summary>
    public enum FootstepType
    {
        Basic,
        Conveyorbelt,
        Gravel,
        MetalHollow,
        MetalSolid,
        Wet
    }
}
