/*
 * Makes the agent stop and wait. IsTriggered never fires; instead a damage listener enters the
 * state when health percent is at or below healthPercentToTrigger, a 50% roll passes, the agent is
 * not falling, in pain or stunned, and fewer than triggerTimesAmount entries have happened. After
 * minutesToWait minutes it runs nextState.
 */
using AI;
using AI.Agents;
using Assets.Scripts.Utils;
using UnityEngine;

public class HideState : TriggerableAIState
{
    public PPRHD_AI_State nextState;
    public float healthPercentToTrigger = 10;
    public int triggerTimesAmount = 1;

    private int _timesTriggered;
    private ManualTimer _waitTimer;
    public float minutesToWait = 0.5f;

    public override PPRHD_AI_State Type => PPRHD_AI_State.Hide;

    protected override bool IsCooldownScaledByTempo => false;

    public override void OnAgentStart()
    {
        base.OnAgentStart();
        Agent.Health.OnDamaged.AddListener(delegate(PPRHD_Damage damage)
        {
            if (Agent.Health.HealthPercent <= healthPercentToTrigger && 
                RandomUtil.GetChance(50) &&
                Agent.CurrentStateType != PPRHD_AI_State.Fall &&
                Agent.CurrentStateType != PPRHD_AI_State.Pain &&
                Agent.CurrentStateType != PPRHD_AI_State.Stun &&
                _timesTriggered < triggerTimesAmount)
            {
                // Counts entries for this agent; the count is never reset here.
                _timesTriggered++;
                RunState(PPRHD_AI_State.Hide);
            }
        });
        // Minutes to seconds, e.g. 0.5 gives 30 s.
        _waitTimer = new ManualTimer(minutesToWait * 60);
    }

    public override void OnEnter(params object[] args)
    {
        base.OnEnter(args);
        Agent.Stop();
    }

    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);
        _waitTimer.Update();
        if (_waitTimer.IsFinished.Value)
        {
            RunState(nextState);
        }
    }

    public override void OnExit()
    {
        base.OnExit();
        // Re-enables path control on the way out.
        Agent.PathController.Enabled = true;
    }

    public override bool IsTriggered()
    {
        // Entry comes only from the damage listener.
        return false;
    }
        
}
