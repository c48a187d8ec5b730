/*
 * Serializable identifiers of features whose availability can be toggled, None first.
 */
using System;

namespace Features
{
    [Serializable]
    public enum FeatureType
    {
        None,
        Characters,
        QuickSaves,
        Subtitles,
        RadialMenu,
        SurvivalMode,
        LegSkins,
        ThirdPerson
    }
}
