/*
 * Melee weapon whose hit collider is switched on by the primary fire action and off again when the
 * fire-ended event dispatches, 0.2 seconds later through a timer.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using UnityTimer;
using DALDELOR.Scripts.ToolsEngine;

public class MELDEVO_WPN_Melee : PPRHD_WPN_Base
{
    public float damageAmount = 1.0f;
    public Collider meleeCollider;
    public float damageAmountRandom = 0;
    public float forceAmount = 0;

    protected UnityTimer.Timer FireEndTimer = null;

    protected override void Start()
    {
        base.Start();

        meleeCollider.enabled = false;
        OnFireEnded.AddListener(disableMeleeCollider);
        // Damage and force are copied here once, so later changes to these fields do not reach the
        // collider.
        PPRHD_wpn_melee_collider collider = meleeCollider.GetComponent<PPRHD_wpn_melee_collider>();
        collider.damageAmount = damageAmount;
        collider.forceAmount = forceAmount;

        return;
    }

    protected override void Update()
    {
        base.Update();

        return;
    }

    protected override void FireAction1()
    {
        base.FireAction1();

        meleeCollider.enabled = true;

        // Cancelling the pending timer makes a repeated fire restart the 0.2 second window, so an
        // older timer cannot disable the collider early.
        FireEndTimer?.Cancel();
        FireEndTimer = UnityTimer.Timer.Register(0.2f, () => OnFireEnded?.Dispatch());

        return;
    }

    private void disableMeleeCollider()
    {
        meleeCollider.enabled = false;
    }
}
