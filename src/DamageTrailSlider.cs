/*
 * Drives a trailing bar behind a main health slider. When the main value drops, the trail holds at
 * the old value for a delay and then drains toward the new one at a fixed rate. When the main
 * value rises, the trail snaps up at once. LateUpdate feeds Tick, which compares the main value
 * with the one seen on the previous tick. Hit, Combo and Refill change the main bar directly, and
 * TickSimCombo inside Tick spaces out the combo hits.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class DamageTrailSlider : MonoBehaviour
{
    [Tooltip("main health slider")]
    public Slider mainBar;

    [Tooltip("slider behind main bar with a white fill")]
    public Slider trailBar;

    [Header("optional flash")]
    public Graphic trailFill;

    [Tooltip("seconds trail waits after the last hit before draining")]
    public float drainDelay = 0.6f;

    [Tooltip("normalized units per second")]
    public float drainSpeed = 0.5f;

    [Tooltip("every new hit restarts the delay so combos stack up in the trail")]
    public bool restartDelayOnHit = true;

    [Tooltip("keep draining during hitstop and slowmo")]
    public bool useUnscaledTime = true;

    public Color hitColor = Color.white;
    public Color drainColor = new Color(1f, 0.85f, 0.85f, 1f);

    [Tooltip("damage per hit in percent of max")]
    [Range(0.5f, 50f)]
    public float simDamagePercent = 5f;

    [Min(1)]
    public int simComboHits = 5;

    [Tooltip("seconds between combo hits")]
    [Min(0f)]
    public float simComboInterval = 0.15f;

    /// <summary>
    /// -1 is below any normalized value, so a first Tick always sees a change, though Snap in
    /// OnEnable normally replaces it first.
    /// </summary>
    float _lastMain = -1f;
    float _delayTimer = 0f;

    int _simHitsLeft = 0;
    float _simHitTimer = 0f;

    void Awake()
    {
        if (mainBar == null)
            mainBar = GetComponent<Slider>();

        if (trailBar != null)
        {
            trailBar.interactable = false;
            trailBar.transition = Selectable.Transition.None;
        }
    }

    void OnEnable()
    {
        Snap();
    }

    void OnDisable()
    {
    }

    public void Snap()
    {
        if (mainBar == null || trailBar == null)
            return;

        _lastMain = mainBar.normalizedValue;
        trailBar.normalizedValue = _lastMain;
        _delayTimer = 0f;

        SetFillColor(hitColor);
    }

    void LateUpdate()
    {
        float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        Tick(dt);
    }

    void Tick(float dt)
    {
        if (mainBar == null || trailBar == null)
            return;

        TickSimCombo(dt);

        float m = mainBar.normalizedValue;

        // A drop arms the delay. With restartDelayOnHit false, further drops during a running
        // delay leave the timer alone, so a combo drains sooner.
        if (!Mathf.Approximately(m, _lastMain))
        {
            if (m > _lastMain)
            {
                trailBar.normalizedValue = m;
                _delayTimer = 0f;
            }
            else
            {
                if (restartDelayOnHit || _delayTimer <= 0f)
                {
                    _delayTimer = drainDelay;

                    SetFillColor(hitColor);
                }
            }

            _lastMain = m;
        }

        float t = trailBar.normalizedValue;

        // The trail is kept at or above the main bar, and once the drain catches up it simply
        // follows the main bar.
        if (t <= m)
        {
            trailBar.normalizedValue = m;
            return;
        }

        if (_delayTimer > 0f)
        {
            _delayTimer -= dt;
            return;
        }

        SetFillColor(drainColor);

        // Example: drainSpeed 0.5 with dt 0.02 moves the trail 0.01 per frame, so a gap of 0.25
        // closes half a second after the delay ends.
        trailBar.normalizedValue = Mathf.MoveTowards(t, m, drainSpeed * dt);
    }

    void SetFillColor(Color c)
    {
        if (trailFill != null)
            trailFill.color = c;
    }

    void Hit()
    {
        BeginSim();
        SimHit();
    }

    void Combo()
    {
        BeginSim();

        SimHit();

        // The first combo hit lands immediately, so simComboHits 5 leaves 4 for TickSimCombo, one
        // every simComboInterval seconds.
        _simHitsLeft = simComboHits - 1;
        _simHitTimer = simComboInterval;
    }

    void Refill()
    {
        BeginSim();

        _simHitsLeft = 0;

        if (mainBar == null)
            return;

        mainBar.normalizedValue = 1f;
        Snap();
    }

    void SimHit()
    {
        if (mainBar == null)
            return;

        // Each simulated hit removes simDamagePercent of the full bar, clamped at zero: 5 turns
        // 0.30 into 0.25.
        mainBar.normalizedValue = Mathf.Max(0f, mainBar.normalizedValue - (simDamagePercent / 100f));

        if (Application.isPlaying)
        {
            var shaker = mainBar.GetComponent<SimpleShaker>();
            if (shaker != null)
                shaker.TriggerShakeCustom(0.1f, 0.1f, 0.5f);
        }
    }

    void TickSimCombo(float dt)
    {
        if (_simHitsLeft <= 0)
            return;

        _simHitTimer -= dt;

        if (_simHitTimer > 0f)
            return;

        SimHit();
        _simHitsLeft--;

        _simHitTimer = simComboInterval;
    }

    void BeginSim()
    {
    }
}
