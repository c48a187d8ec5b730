using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Timings of PPRHD_LightFlicker, in milliseconds: a lit spell, then a number of flicks, each a
/// dark spell followed by a flick in one of the colors.
/// </summary>
[CreateAssetMenu(fileName = "PPRHD_LightFlickerPreset", menuName = "DALDELOR/PPRHD_LightFlickerPreset")]
public class PPRHD_LightFlickerPreset : ScriptableObject
{
    public List<Color> Colors = new List<Color>();
    public float minLightMs = 1000f;
    public float maxLightMs = 3000f;
    public float minDarkMs = 30f;
    public float maxDarkMs = 120f;
    public float minFlickMs = 30f;
    public float maxFlickMs = 120f;
    public int minFlicks = 1;
    public int maxFlicks = 4;
    public bool playSound = true;
}
