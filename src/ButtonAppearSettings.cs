/*
 * Serializable fade timing and easing, plus the FMOD event paths for the sounds played while
 * buttons appear, editable per instance in the Inspector.
 */
using System;
using DG.Tweening;
using FlowCanvas;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

[Serializable]
public class ButtonAppearSettings
{
    public float fadeDuration = 0.35f;
    public Ease fadeEase = Ease.OutQuad;
    [EventRef] public string sfx = "event:/SFX/UI/LetterAppear";
    [EventRef, Tooltip("Looped instance started right after buttons finish fading in. Empty = no loop.")]
    public string loopSfx = "";
}
