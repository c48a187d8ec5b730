using Sigtrap.Relays;

/// <summary>
/// A drawable power source. It starts as a paper mask; drawing it brings its faces to life, and
/// each face then signals good or bad energy. Hits show on the faces, and so does its death.
/// </summary>
public class PPRHD_Meat : PPRHD_Health_Base
{
    public enum PPRHD_MeatPowerType
    {
        good,
        bad
    }

    public PPRHD_MeatFaceState PPRHD_CurrentMeatObjectState = PPRHD_MeatFaceState.normal_paper_state_mask;

    public readonly Relay GoodEnergyOn = new Relay();
    public readonly Relay BadEnergyOn = new Relay();
    public readonly Relay OnIWasErazed = new Relay();

    public void OnGetDrawn()
    {
        if (PPRHD_CurrentMeatObjectState != PPRHD_MeatFaceState.normal_paper_state_mask)
        {
            return;
        }

        PPRHD_CurrentMeatObjectState = PPRHD_MeatFaceState.alive;
        foreach (PPRHD_MeatFace face in GetComponentsInChildren<PPRHD_MeatFace>())
        {
            face.myMeatObject = this;
            face.born();
        }
    }

    /// <summary>
    /// Only a living meat takes damage: the paper mask and the dead meat ignore hits.
    /// </summary>
    public override void Damage(PPRHD_Damage damage)
    {
        if (PPRHD_CurrentMeatObjectState != PPRHD_MeatFaceState.alive)
        {
            return;
        }

        base.Damage(damage);
        if (PPRHD_CurrentMeatObjectState == PPRHD_MeatFaceState.alive)
        {
            foreach (PPRHD_MeatFace face in GetComponentsInChildren<PPRHD_MeatFace>())
            {
                face.get_hit();
            }
        }
    }

    public override void Die(PPRHD_Damage damage)
    {
        PPRHD_CurrentMeatObjectState = PPRHD_MeatFaceState.dead;
        foreach (PPRHD_MeatFace face in GetComponentsInChildren<PPRHD_MeatFace>())
        {
            face.dead();
        }

        base.Die(damage);
    }
}
