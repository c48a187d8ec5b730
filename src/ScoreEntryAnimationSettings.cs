/*
 * Holds the tuning values for animating one score entry: its appear pop, the count-up of its value
 * with a speed boost that grows with the target, the star or no-star reveal, slider fill and fade,
 * layout offset and FMOD sound events. The class has no behaviour of its own, so whatever code
 * plays the animation reads these fields.
 */
using System;
using FMODUnity;
using Sirenix.OdinInspector;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Serializable lets Unity store an instance inline in the component or asset that owns it, so the
/// initializers below only seed new instances and saved inspector values take over after that.
/// </summary>
[Serializable]
public class ScoreEntryAnimationSettings
{
// Appear ------------------------------------------------------------------
    [Tooltip("Minimum absolute fade-in duration (seconds). Effective fade-in = max(fraction × countUpDur, this).")]
    public float sliderFadeInMinDuration;

    [Header("Appear")]
    public float appearStartScale = 1.6f;
    public float appearDuration = 0.25f;
    /// <summary>
    /// OutBack is a DOTween ease that overshoots past the end scale and then settles back.
    /// </summary>
    public Ease appearEase = Ease.OutBack;

    // Counter -----------------------------------------------------------------
    [Header("Counter")]
    [Tooltip("Units accumulated per real second. Higher target value → longer animation. Units mean: seconds for time entries, points for score, items for secrets/lore.")]
    public float countUpSpeed = 50f;
    /// <summary>
    /// Both speed fields default to 50, so with the defaults the cap changes nothing until
    /// countUpSpeed is raised above it.
    /// </summary>
    [Tooltip("Upper cap on count-up speed (units/sec) before boost multiplier. Effective base speed = min(countUpSpeed, this); 0 disables the cap.")]
    public float maxCountUpSpeed = 50f;

    [Header("Speed Boost (progressive multiplier on top of base speed)")]
    [Tooltip("Targets at or below this value get no boost (multiplier = 1).")]
    public float speedBoostThreshold = 10f;
    [Tooltip("Multiplier exactly at the threshold (default 2 → x2 at threshold).")]
    public float speedBoostBase = 2f;
    [Tooltip("Each time target multiplies by this factor, multiplier doubles. Default 2.5 → at threshold x2, at threshold×2.5 x4, at threshold×6.25 x8, etc. Lower = more aggressive ramp for huge targets like score 100k+.")]
    public float speedBoostDoubleEvery = 2.5f;
    /// <summary>
    /// With the default threshold, base and step, the multiplier reaches 2000 at a target of
    /// roughly 92,000, so larger targets all share that cap.
    /// </summary>
    [Tooltip("Hard cap on the boost multiplier. Needs to be high enough for huge values like score 100k-200k.")]
    public float speedBoostMax = 2000f;

    public float afterCountDelay = 0.15f;

    // Star --------------------------------------------------------------------
    [Header("Star")]
    public float starAppearStartScale = 2f;
    public float starAppearDuration = 0.25f;
    public Ease starAppearEase = Ease.OutBack;
    /// <summary>
    /// These are DOTween shake settings: strength is the largest offset and vibrato is how many
    /// times it vibrates over the duration.
    /// </summary>
    public float starShakeDuration = 0.4f;
    public float starShakeStrength = 12f;
    public int starShakeVibrato = 18;
    [Tooltip("After scale-down, star instantly snaps to a random Z rotation within ±[min..max] degrees from initial.")]
    public float starRotationMinDegrees = 5f;
    public float starRotationMaxDegrees = 15f;

    // Counter color change on star ---------------------------------------------
    [Header("Counter Highlight (fires together with star)")]
    [Tooltip("Color used while counter is ticking (overrides TMP prefab color). Highlight color is supplied per-entry by the caller.")]
    public Color counterNeutralColor = Color.white;
    /// <summary>
    /// These are DOTween punch settings, where elasticity from 0 to 1 sets how far the punch swings
    /// back past its start.
    /// </summary>
    public float counterPunchStrength = 0.25f;
    public float counterPunchDuration = 0.3f;
    public int counterPunchVibrato = 6;
    public float counterPunchElasticity = 0.8f;

    // No-star marker ------------------------------------------------------------
    [Header("No-Star Marker (fires at same moment if star isn't earned)")]
    public float noStarPunchStrength = 0.3f;
    public float noStarPunchDuration = 0.3f;
    public int noStarPunchVibrato = 6;
    public float noStarPunchElasticity = 0.8f;
    public float noStarFadeDuration = 2.2f;
    [Tooltip("Final alpha after fade-out (1 = no fade, 0 = fully invisible).")]
    [Range(0f, 1f)] public float noStarFadeTargetAlpha = 0.3f;

    // Slider --------------------------------------------------------------------
    [Header("Slider")]
    public Color sliderBaseColor = new(0.4f, 0.85f, 0.4f, 1f);
    public float sliderFadeDuration = 0.4f;

    /// <summary>
    /// With a 2 s count-up, 0.15 gives a 0.3 s fade-in, which holds unless sliderFadeInMinDuration
    /// is larger. That field has no initializer, so it starts at 0.
    /// </summary>
    [Tooltip("Fraction of countUpDuration spent fading IN fill alpha 0→1 at the very start")]
    [Range(0f, 1f)]
    public float sliderFadeInFraction = 0.15f;

    // Per-track layout ---------------------------------------------------------
    [Header("Layout")]
    [Tooltip("X shift of label + counter for entries without a medal column (difficulty, lore), so they look centered.")]
    public float noMedalContentOffsetX = 80f;

    // Sounds -------------------------------------------------------------------
    [Header("Sounds")]
    [EventRef] public string appearSfx       = "event:/SFX/UI/LetterAppear";
    /// <summary>
    /// This field has the same default event path as appearSfx, so both moments play the same sound
    /// until one is changed.
    /// </summary>
    [EventRef] public string starSfx         = "event:/SFX/UI/LetterAppear";

    [EventRef]
    [Tooltip("Plays when the no-star marker (X) appears. Empty = no sound.")]
    public string noStarSfx = "";
    [EventRef]
    [Tooltip("One-shot tick fired while the slider fills. Empty = no ticks.")]
    public string sliderTickSfx = "";
    /// <summary>
    /// Across the allowed range, one full fill gives between 2 and 200 ticks, and the default 0.03
    /// gives about 33.
    /// </summary>
    [Tooltip("How much normalized slider progress (0..1) must accumulate between ticks. E.g. 0.03 = a tick every 3% of fill. Lower = more ticks.")]
    [Range(0.005f, 0.5f)]
    public float sliderTickStep = 0.03f;
}
