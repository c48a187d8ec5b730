/*
 * A melee enemy that holds dash settings, a child melee collider and an optional engage sound
 * instance. Construct finds the collider and creates the sound instance only when the sound pack
 * returns a non-empty name, and OnDestroy stops that instance immediately. EnableMeleeCol and
 * DisableMeleeCol switch the collider's object on and off.
 */
using FMOD.Studio;
using UnityEngine;
using STOP_MODE = FMOD.Studio.STOP_MODE;

namespace AI.Behaviours
{
public class Zombie : MeleeEnemy
{
    [SerializeField] private DashSetup dashSetup;
    public EventInstance EngageSoundInstance { get; private set; }
    public PPRHD_AI_MeleeCollider DashMeleeCollider { get; private set; }

    [System.Serializable]
    public class DashSetup
    {
        public float Distance = 3f;
        public float CooldownTime = 10f;
    }

    protected override void Construct()
    {
        base.Construct();
        // Passing true also searches inactive children, so the collider is found even while its
        // object starts switched off.
        DashMeleeCollider = GetComponentInChildren<PPRHD_AI_MeleeCollider>(true);
        if (SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Engage) != "")
            EngageSoundInstance =
                GameSounds.Instance.CreateInstance(SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Engage));
    }


    void BoostSpeed()
    {
    }

    void EnableMeleeCol()
    {
        DashMeleeCollider.gameObject.SetActive(true);
        var target = TargetTransform.position;
        if (TargetTransform == Player.transform)
            target = Player.lastGroundedPos;
        target += transform.forward * -1f;
    }

    void DisableMeleeCol()
    {
        // While the enemy is in the Fall state, path following is left as it is instead of being
        // turned back on.
        if (CurrentStateType != PPRHD_AI_State.Fall)
            PathController.Enabled = true;
        DashMeleeCollider.gameObject.SetActive(false);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        EngageSoundInstance.stop(STOP_MODE.IMMEDIATE);
    }

    public DashSetup Dash => dashSetup;
}
}
