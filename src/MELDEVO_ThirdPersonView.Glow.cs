using UnityEngine;

public partial class MELDEVO_ThirdPersonView
{
    /// <summary>
    /// Copies the first-person railgun's glow onto the model's gun in that hand: the body slots
    /// that use the railgun's body material and the charge meters. The parts are searched again
    /// whenever the model shows another gun.
    /// </summary>
    private void GlowGun(PPRHD_WPN_Railgun railgun, bool left)
    {
        Transform gun = _model.GetChargeGun(left);
        if (gun == null)
            return;
        ChargeGun parts = _chargeGuns[left ? 1 : 0];
        if (parts.Gun != gun)
            FindChargeParts(parts, gun, railgun);
        for (int i = 0; i < parts.Bodies.Count; i++)
        {
            parts.Bodies[i].GetPropertyBlock(_glowBlock, parts.BodySlots[i]);
            _glowBlock.SetFloat(PPRHD_WPN_Railgun.EmissionAmountId, railgun.BodyGlow(left));
            parts.Bodies[i].SetPropertyBlock(_glowBlock, parts.BodySlots[i]);
        }
        foreach (Renderer meter in parts.Meters)
        {
            meter.GetPropertyBlock(_glowBlock);
            _glowBlock.SetFloat(PPRHD_WPN_Railgun.EmissionAmountId, railgun.MeterGlow(left));
            meter.SetPropertyBlock(_glowBlock);
        }
    }
}
