/*
 * Plays a warning sound, stops the agent and, one second later, fires the attack animation and
 * spawns an expanding death wave at the agent's feet. OnUpdate runs nextState on its first call,
 * so the wave comes from the timer after the state has been left; the timer is registered with the
 * agent as owner.
 */
using System;
using AI;
using AI.Agents;
using AI.Behaviours;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityTimer;

public class DeathWaveState : TriggerableAIState
{
    public PPRHD_AI_State nextState;
    public string AnimationName = "Attack";
    public float maxRadius = 50f;
    public float speed = 15f;
    public float damage = 10f;
    public string WarnSound;
    private Timer _jumpWarnTimer;

    public override PPRHD_AI_State Type => PPRHD_AI_State.DeathWave;
    
    public override void OnEnter(params object[] args)
    {
        PPRHD_Music.Instance.PlaySound(WarnSound, Agent.transform.position);
        Agent.Stop();
        // Re-entering within the second cancels the earlier pending wave.
        _jumpWarnTimer?.Cancel();
        _jumpWarnTimer = Timer.Register(1, () =>
        {
            Animator.SetTrigger(AnimationName);
            // A mad AggroEnemy plays the animation but spawns no wave.
            if (Agent is AggroEnemy { IsMad: true })
                return;
            Singleton<PPRHD_Game>.Instance.SpawnDeathWave(
                Agent.transform.position + Vector3.up * 0.5f, 
                maxRadius, 
                speed, 
                damage * Agent.Modifiers.DamageOverrideRatio);
        }, autoDestroyOwner: Agent);
    }

    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);
        RunState(nextState);
    }
    
    public override bool IsTriggered()
    {
        // Reports triggered whenever the agent is not jumping.
        if (Agent.Flags.Has(AgentFlag.Jumping))
            return false;
        return true;
    }
}
