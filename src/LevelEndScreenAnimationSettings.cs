/*
 * Groups the tuning values for the level end screen into serializable classes: pacing pauses,
 * score entry, button, header and "Perfect" panel appearance, per-entry count-up speed, and medal
 * and character sounds. They hold data only. LevelEndScreenAnimationSettings is the root that
 * nests one instance of each group.
 */
using System;
using DG.Tweening;
using FMODUnity;
using UnityEngine;

[Serializable]
public class LevelEndScreenPacingSettings
{
    [Tooltip("Pause after level name appears, before first entry")]
    public float beforeFirstEntry = 1f;
    [Tooltip("Pause between consecutive score entries")]
    public float betweenEntries = 1f;
    [Tooltip("Pause after last entry, before buttons appear")]
    public float beforeButtons = 2f;
    [Tooltip("Pause after buttons finished appearing, before friend scores refresh")]
    public float afterButtons = 1f;
}

[Serializable]
public class LevelEndScreenAnimationSettings
{
    /// <summary>
    /// Every group is created by its field initializer, so a new root object starts with defaults
    /// rather than null references.
    /// </summary>
    public LevelEndScreenPacingSettings pacing = new LevelEndScreenPacingSettings();
    public ScoreEntryAnimationSettings entry = new ScoreEntryAnimationSettings();
    public ButtonAppearSettings buttons = new ButtonAppearSettings();
    public HeaderAppearSettings headers = new HeaderAppearSettings();
    public PerEntrySpeedMultipliers speedMultipliers = new PerEntrySpeedMultipliers();
    public PerfectAppearSettings perfect = new PerfectAppearSettings();
    public MedalsAndCharactersSoundSettings medalsAndCharactersSounds = new MedalsAndCharactersSoundSettings();
}

[Serializable]
public class PerfectAppearSettings
{
    [Header("Appear (scale-in + fade-in)")]
    [Tooltip("Starting scale before the panel snaps to 1.0. > 1 = panel shrinks into place from large.")]
    public float startScale = 2f;
    [Tooltip("Duration of both the scale-in and the fade-in. Keep it short for a snappy feel.")]
    public float duration = 0.18f;
    /// <summary>
    /// Ease is DOTween's easing enum. Scale and fade use separate curves, so they can differ while
    /// sharing one duration.
    /// </summary>
    public Ease scaleEase = Ease.OutQuart;
    public Ease fadeEase = Ease.OutQuad;

    [Header("Pause")]
    [Tooltip("Pause after the appear finishes before continuing to buttons.")]
    public float postDelay = 0.3f;

    [Header("Sound")]
    [Tooltip("Default appear SFX (used for the \"Perfect\" panel and as a fallback for medal/character shutters when their own SFX is empty).")]
    [EventRef] public string sfx = "";
}

[Serializable]
public class MedalsAndCharactersSoundSettings
{
    [Header("Medal appear SFX (per tier)")]
    [Tooltip("Played when the bronze medal appears. If empty, falls back to perfect.sfx.")]
    [EventRef] public string bronzeSfx = "";
    [Tooltip("Played when the silver medal appears. If empty, falls back to perfect.sfx.")]
    [EventRef] public string silverSfx = "";
    [Tooltip("Played when the gold medal appears. If empty, falls back to perfect.sfx.")]
    [EventRef] public string goldSfx = "";
    [Tooltip("Played when the platinum medal appears. If empty, falls back to perfect.sfx.")]
    [EventRef] public string platinumSfx = "";

    [Header("Character unlock appear SFX")]
    [Tooltip("Played when a newly-unlocked character appears. If empty, falls back to perfect.sfx.")]
    [EventRef] public string characterSfx = "";
}

[Serializable]
public class HeaderAppearSettings
{
    [Header("Slam")]
    [Tooltip("Scale the header slams in from.")]
    public float startScale = 3f;
    [Tooltip("Slam duration.")]
    public float duration = 0.25f;
    [Tooltip("Random tilt on slam (degrees).")]
    public float rotation = 8f;

    [Header("Impact")]
    public float punch = 0.15f;
    public float shakeDistance = 15f;
    public float impactDuration = 0.3f;

    [Space]
    [Tooltip("Pause between level name and level cleared appear.")]
    public float interval = 0.15f;

    [Tooltip("Played on level cleared header impact.")]
    public string sfx = "event:/SFX/UI/StartRitual";

    [Tooltip("Played on level name impact on campaign clear or waves victory.")]
    public string clearedSfx = "event:/SFX/Level/LevelStatus/LevelCleared";

    /// <summary>
    /// Headers first appear at screen centre, hold there for centerHold, and then travel to their
    /// final place over moveDuration using moveEase.
    /// </summary>
    [Header("Center → place")]
    [Tooltip("Headers slam in at screen center, wait this long, then move to their place.")]
    public float centerHold = 0.6f;
    [Tooltip("Move from center to the headers' place.")]
    public float moveDuration = 0.4f;
    public Ease moveEase = Ease.InOutCubic;
}
[Serializable]
public class PerEntrySpeedMultipliers
{
    [Tooltip("Extra count-up speed multiplier for the time entry (1 = no boost).")]
    public float time = 1f;
    [Tooltip("Max duration (sec) of the time entry count-up, so very long runs don't count forever. 0 = no cap.")]
    public float timeMaxDuration = 5f;

    [Header("Score (two-tier by threshold)")]
    [Tooltip("Score values at or below this use scoreBelow; above this use scoreAbove.")]
    public float scoreThreshold = 100000f;
    [Tooltip("Extra count-up speed multiplier for score ≤ threshold.")]
    public float scoreBelow = 7f;
    [Tooltip("Extra count-up speed multiplier for score > threshold.")]
    public float scoreAbove = 20f;

    [Tooltip("Extra count-up speed multiplier for the secrets entry (1 = no boost).")]
    public float secrets = 1f;
    [Tooltip("Extra count-up speed multiplier for the lore entry (1 = no boost).")]
    public float lore = 1f;
}
