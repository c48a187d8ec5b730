/*
 * Asset mapping each MarkerType to its map sprite; the Odin serialized base lets the dictionary be
 * saved.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using static MapManager;

[CreateAssetMenu(fileName = "MapMarkerTypes", menuName = "Scriptable Objects/MapMarkerTypes")]
public class MapMarkerTypes : SerializedScriptableObject
{
    public Dictionary<MarkerType, Sprite> MarkerGraphics = new();
}
