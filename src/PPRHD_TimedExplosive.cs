/*
 * Turns a destructible explosive into a fuse. After an arming delay a countdown runs while the
 * feedback renderer blinks, and the blink speeds up past the halfway point. When the countdown
 * ends, the object kills itself with 9999 damage. While held, and if HoldExplodeIfBeingHold is
 * set, the countdown is kept at zero.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityTimer;

[RequireComponent(typeof(KnockBackReceiver))]
[RequireComponent(typeof(PPRHD_Health_Base))]
public class PPRHD_TimedExplosive : PPRHD_Destructibe_Explosive
{
    [Header("Explosive Timed")]
    public float delayOfExplostion = 0.5f;
    public float timeToAutoExplode = 1;
    public bool HoldExplodeIfBeingHold;
    public Renderer renderedToFeedback;
    bool startDetonating;
    Timer beforeDetonationTimer;
    float timerToAutoExplode;
    public bool _beingHold;

    protected override void Start()
    {
        base.Start();

        // Arming only flips startDetonating; the countdown itself runs in Update.
        beforeDetonationTimer = UnityTimer.Timer.Register(delayOfExplostion, () => { startDetonating = true; });
    }

    protected override void Update()
    {
        base.Update();

        if (HoldExplodeIfBeingHold && _beingHold)
        {
            // Resets the countdown rather than pausing it, so after release the full
            // timeToAutoExplode runs again.
            timerToAutoExplode = 0;
            return;
        }

        if (startDetonating)
        {
            timerToAutoExplode += Time.deltaTime;
            float frequency = 0.25f;
            if (timerToAutoExplode / timeToAutoExplode > 0.5)
            {
                frequency = 0.1f;
                
            }

            // A cosine with a period of frequency seconds is mapped to 0..1 and rounded, giving an
            // on/off blink. With timeToAutoExplode at 1, the period drops from 0.25 s to 0.1 s
            // after 0.5 s of counting.
            var value = Mathf.Cos(Time.time / frequency * 2 * Mathf.PI) * 0.5f + 0.5f;
            value = Mathf.RoundToInt(value);
             
            renderedToFeedback.material.SetFloat("_PPRHD_PulseFactor", value);

            if (timerToAutoExplode >= timeToAutoExplode)
            {
                PPRHD_Damage _damage = new PPRHD_Damage(9999, transform.position, Vector3.up, 0, null, null, false, PPRHD_damage_type.BulletGeneric);
                Die(_damage);
            }
        }
    }

    void OnDestroy()
    {
        // Stops the arming callback from firing after the object is gone.
        beforeDetonationTimer?.Cancel();
    }
}
