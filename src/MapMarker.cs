using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One marker on the map: the UI element MapManager moves for the target it keys the marker by.
/// </summary>
public class MapMarker
{
    public readonly RectTransform uiElement;
    public readonly MapMarkerUIInstance MapMarkerUIInstance;
    public readonly Image iconImage;
    public MapManager.MarkerType MarkerType;
    /// <summary>
    /// Zero means the marker follows the target's own position.
    /// </summary>
    public Vector3 position;
    public Color color = Color.white;
    public float currentAlpha = 1f;
    public float sizeScale = 1f;
    public Tween pulseTween;

    public MapMarker(GameObject target, RectTransform uiElement, bool keepInScreenRange)
    {
        this.uiElement = uiElement;
        MapMarkerUIInstance = uiElement.GetComponent<MapMarkerUIInstance>();
        if (MapMarkerUIInstance != null)
        {
            MapMarkerUIInstance.KeepInScreenRange = keepInScreenRange;
        }

        iconImage = MapMarkerUIInstance != null && MapMarkerUIInstance.IconImage != null
            ? MapMarkerUIInstance.IconImage
            : uiElement.GetComponent<Image>();
    }
}
