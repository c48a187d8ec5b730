/*
 * Stagger window before a finishing hit: entry swaps in the final-blow damage modifiers, heals one
 * point, plays pain and shows the indicator, and after StaggerTime seconds the state returns to
 * Idle. Exit restores the modifiers captured at agent start and heals a share of max health. No
 * other state can interrupt it.
 */
using System;
using AI;

public class FinalBlowState : AIState
{
    public ManualTimer _staggetTimer;
    public float StaggerTime = 10f;
    public float HealIfFailedPercent = 0.1f;
    private PPRHD_Data_DamageModifier _ogModifiers;

    public override PPRHD_AI_State Type => PPRHD_AI_State.FinalBlow;

    public override void OnAgentStart()
    {
        // Captures the modifiers in place at agent start so OnExit can put them back.
        _ogModifiers = Health.DamageModifiers;
        base.OnAgentStart();
    }

    public override void OnEnter(params object[] args)
    {
        Health.SwitchModifiers(Health.FinalBlowModifier);
        // A fresh timer on each entry gives the full StaggerTime every time.
        _staggetTimer = new ManualTimer(StaggerTime);
        Health.Heal(1);
        Animator.SetTrigger("Pain");
        Agent.FinalBlowIndicator.SetActive(true);
        base.OnEnter(args);
    }

    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);
        _staggetTimer.Update();
        if (_staggetTimer.IsFinished.Value)
        {
            RunState(PPRHD_AI_State.Idle);
        }
    }

    public override void OnExit()
    {
        Health.SwitchModifiers(_ogModifiers);
        // Runs on every exit, e.g. max health 500 × 0.1 = 50 healed.
        Health.Heal(Health.HealthAmountMax * HealIfFailedPercent);
        Agent.FinalBlowIndicator.SetActive(false);
        base.OnExit();
    }

    public override bool CanBeInterrupted(AIState other)
    {
        return false;
    }
}
