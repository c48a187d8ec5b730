/*
 * Detonates explosions at the positions of this object's descendants, either all together or one
 * at a time, and reports completion to level scripts. Awake fills ExplosionTransforms, and each
 * spawn goes through the game singleton with a player damage value chosen at that moment. The
 * sequential modes run a coroutine whose handle is kept in _coroutine. When a mode finishes, it
 * fires its own UnityEvent and then the shared AllDone relay.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GarleRix.Scripting;
using Sigtrap.Relays;
using UnityEngine;
using UnityEngine.Events;
using UnityTimer;

public class PPRHD_explosionGroup : MELDEVO_ScriptingEntity_base
{
    public List<Transform> ExplosionTransforms;
    [Header("Main")] public PPRHD_Explosion.PPRHD_ExplosionScale ExplosionScale;

    [Header("Additional")] public bool NoDamageToPlayer;
    public bool ForceAIToFall;
    public bool ShakeMono;

    public float delayBetweenExplosions = 1f;
    
    
    
    /// <summary>
    /// This value is returned unchanged whenever NoDamageToPlayer is off.
    /// </summary>
    float DamageToPlayer = 1f;
    public float DamageAmountToEnemies = 50f;
    public float HitForce = 50f;

    public float DelayForEventOneByOne = 3f;


    [SLevelScript("On All Detonated At Once", Category = "Explosions")]
    public UnityEvent AllDetonatedAtOnce;

    [SLevelScript("On All Detonated One By One", Category = "Explosions")]
    public UnityEvent AllDetonatedOneByOne;

    [SLevelScript("On All Done", Category = "Explosions")]
    public Relay AllDone = new Relay();


    private void Reset()
    {
        gameObject.name = "Explosion_Group_";
    }

    public void AddAllChildrenToTheList()
    {
        // GetComponentsInChildren searches the whole hierarchy below this object and includes this
        // transform itself, so that entry is removed next. Grandchildren and deeper descendants
        // also become explosion points.
        ExplosionTransforms = GetComponentsInChildren<Transform>().ToList();
        ExplosionTransforms.Remove(transform);
    }

    private void Awake()
    {
        // Rebuilding the list here replaces any list assigned in the inspector.
        AddAllChildrenToTheList();
    }

    void OnDrawGizmos()
    {
        foreach (var VARIABLE in ExplosionTransforms)
        {
            GizmoUtility.HandleLabel(VARIABLE.position, VARIABLE.gameObject.name, 1f, Color.white);
            Gizmos.color = new Color(0, 255, 255, 0.2f);
            Gizmos.DrawSphere(VARIABLE.position, 1);
        }
    }

    
    /// <summary>
    /// With NoDamageToPlayer on, the damage is 0 for an Hp1 character or when health is at 20
    /// percent or less, and 1 otherwise, including when no player instance exists.
    /// </summary>
    float GetDamageToPlayer()
    {
        if (!NoDamageToPlayer) {
            return DamageToPlayer;
        }

        var player = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
        if (player != null) {
            if (player.CharacterType == Characters.CharacterType.Hp1) {
                return 0;
            }
            if (player.Health != null && player.Health.HealthPercent <= 20) {
                return 0;
            }
        }

        return 1f;
    }

    void SpawnExplosion(Vector3 position)
    {
        var explosion = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_Game>.Instance.SpawnExplosion(false, position, null,
            ExplosionScale,  GetDamageToPlayer(), DamageAmountToEnemies, HitForce, ForceAIToFall,
            1f, ShakeMono);
        // Status effects on the player follow the flag directly, whatever damage value was chosen
        // above.
        explosion.NoStatusEffectToPlayer = NoDamageToPlayer;
        explosion.DetonateExplosion();
    }

  
    [SLevelScript(Category = "Explosions")]
    public void ExplodeAllAtOnce()
    {
        foreach (var trans in ExplosionTransforms) {
            SpawnExplosion(trans.position);
        }

        AllDetonatedAtOnce?.Invoke();
        AllDone?.Dispatch();
    }

    [SLevelScript(Category = "Explosions")]
    public void ExplodeAllOneByOneInOrder()
    {
        _coroutine = StartCoroutine(OneByOneCoroutine());
    }

    [SLevelScript(Category = "Explosions")]
    public void ExplodeAllOneByOneInRandom()
    {
        // The stored list is shuffled in place, so a later in-order call keeps this random order.
        ExplosionTransforms.Shuffle();
        _coroutine = StartCoroutine(OneByOneCoroutine());
    }

    private Coroutine _coroutine;

    IEnumerator OneByOneCoroutine()
    {
        foreach (var trans in ExplosionTransforms) {
            SpawnExplosion(trans.position);
            // The wait also follows the last explosion, so the events come delayBetweenExplosions
            // plus DelayForEventOneByOne seconds after it.
            yield return new WaitForSeconds(delayBetweenExplosions);
        }

        // Both events fire from the timer callback rather than from the coroutine body.
        Timer.Register(DelayForEventOneByOne, () => {
            AllDetonatedOneByOne?.Invoke();
            AllDone?.Dispatch();
        });


        StopCoroutine(_coroutine);
    }
}
