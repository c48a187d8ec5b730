/*
 * Writes this effect's multiplier into the player's status speed multiplier while the effect runs,
 * and writes 1 back when it stops.
 */
using DALDELOR.Scripts.ToolsEngine;

public class StatusEffect_SpeedMp : MELDEVO_StatusEffect
{
    public float SpeedMp = 0.1f;

    public override void StartStatusEffect()
    {
        base.StartStatusEffect();
        Singleton<PPRHD_player_locomotion_rb>.Instance.statusSpeedEffectMp = SpeedMp;

    }

    public override void StopStatusEffect()
    {
        base.StopStatusEffect();

        // Stopping writes 1, whatever value was there before.
        Singleton<PPRHD_player_locomotion_rb>.Instance.statusSpeedEffectMp = 1f;
    }
}
