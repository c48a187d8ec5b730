/*
 * Melee attack that blows the agent up: each attack action arms a timer that calls Detonation, and
 * the agent's death can also call it. Detonation runs once per state instance and spawns a small
 * explosion at the agent with separate damage for the player and for other enemies.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityTimer;

public class AttackExplodeState : MeleeAttackState
{
    [Header("AttackExplodeState")]
    public float damageToPlayer = 20f;
    public float damageToEnemies = 5f;
    public bool spawnExplostionOnDeath = true;
    public float timeToDetonate = 0.4f;

    private bool _detonatedAlready;
    private Timer _detonationTimer;

    public override void Construct(AI.Agents.AIAgent agent)
    {
        base.Construct(agent);
        
    }

    public override void OnAgentStart()
    {
        base.OnAgentStart();
        if (spawnExplostionOnDeath)
        {
            // AddOnce subscribes a handler that runs a single time.
            Agent.Health.OnDied.AddOnce(damage => Detonation());
        }
    }

    public override void OnEnter(params object[] args)
    {
        base.OnEnter(args);
    }

    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);
    }

    public override void OnExit()
    {
        // A pending detonation is dropped when the state is left before the delay ends; only death
        // can still detonate afterwards.
        _detonationTimer?.Cancel();
        base.OnExit();
    }

    public override void AttackAction()
    {
        if (AttackActionCancelCheck())
            return;
        
        base.AttackAction();
        _detonationTimer?.Cancel();
        // The delay shrinks with attack tempo, e.g. 0.4 / 2 = 0.2 s. Any earlier pending timer is
        // cancelled first, so only one is ever armed.
        _detonationTimer = Timer.Register(timeToDetonate / Agent.Modifiers.AttackTempoMp, () => Detonation(), autoDestroyOwner: Agent);
    }

    private void Detonation()
    {
        // Guards against the timer and the death handler both exploding.
        if (_detonatedAlready) return;
        _detonatedAlready = true;
        
        // With a target override, enemies take at least the scaled player damage, e.g. max(5, 20 ×
        // 1.5) = 30; otherwise just damageToEnemies.
        var finalDamageToEnemies = Agent.HasTargetOverride
            ? Mathf.Max(damageToEnemies, damageToPlayer * Agent.Modifiers.DamageMp)
            : damageToEnemies;
        // A mad agent's explosion deals no damage to the player.
        var adjustedPlayerDamage = Agent.IsMad 
            ? 0 
            : damageToPlayer * Agent.Modifiers.DamageOverrideRatio;
        
        Singleton<PPRHD_Game>.Instance.SpawnExplosion(true, Agent.transform.position + Vector3.up, Agent.gameObject,
            PPRHD_Explosion.PPRHD_ExplosionScale.small, adjustedPlayerDamage, finalDamageToEnemies, 35, false, 1,false, 1, false);
    }
}
