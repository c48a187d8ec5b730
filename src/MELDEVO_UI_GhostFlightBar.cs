/*
 * A thin track with a fill bar, built entirely in code by Create under a given parent. Each
 * LateUpdate polls the player locomotion singleton: the bar is visible only while IsGhostFlight is
 * true, and the fill is scaled by GhostFlightFraction. The image fields are only assigned in
 * Create, so this component needs that path to work.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Полоска заряда полёта под прицелом. Показывается, только пока игрок в полёте.
/// </summary>
public class MELDEVO_UI_GhostFlightBar : MonoBehaviour
{
    private static readonly Color TrackColor = new Color(1f, 1f, 1f, 0.15f);
    private static readonly Color FillColor = new Color(1f, 1f, 1f, 0.5f);

    private const float Width = 60f;
    private const float Height = 4f;

    private const float OffsetY = -50f;

    private Image _track;
    private Image _fill;
    private RectTransform _fillRect;

    public static MELDEVO_UI_GhostFlightBar Create(Transform parent)
    {
        var go = new GameObject("GhostFlightBar", typeof(RectTransform));
        // The layer is copied from the parent so the bar is drawn by the same UI camera setup.
        go.layer = parent.gameObject.layer;

        var rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        // Center anchors and pivot place the bar 50 units below the parent's center, at a size of
        // 60x4.
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = new Vector2(0f, OffsetY);
        rect.sizeDelta = new Vector2(Width, Height);

        var bar = go.AddComponent<MELDEVO_UI_GhostFlightBar>();

        bar._track = go.AddComponent<Image>();
        bar._track.color = TrackColor;
        bar._track.raycastTarget = false;

        var fillGo = new GameObject("Fill", typeof(RectTransform));
        fillGo.layer = go.layer;

        bar._fillRect = (RectTransform)fillGo.transform;
        bar._fillRect.SetParent(rect, false);
        // Stretch anchors with a zero sizeDelta make the fill cover the track exactly.
        bar._fillRect.anchorMin = Vector2.zero;
        bar._fillRect.anchorMax = Vector2.one;
        // The pivot is centered, so scaling x shrinks the fill toward the middle from both ends. A
        // fraction of 0.5 gives a fill 30 units wide, centered.
        bar._fillRect.pivot = new Vector2(0.5f, 0.5f);
        bar._fillRect.sizeDelta = Vector2.zero;

        bar._fill = fillGo.AddComponent<Image>();
        bar._fill.color = FillColor;
        bar._fill.raycastTarget = false;

        // The bar starts hidden until the first LateUpdate sees ghost flight.
        bar.SetShown(false);

        return bar;
    }

    private void LateUpdate()
    {
        var player = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
        bool show = player != null && player.IsGhostFlight;

        // _track.enabled doubles as the visibility state, so images are only toggled when it
        // changes.
        if (_track.enabled != show)
            SetShown(show);

        if (!show)
            return;

        // For example, a fraction of 0.25 gives a fill 15 units wide.
        _fillRect.localScale = new Vector3(player.GhostFlightFraction, 1f, 1f);
    }

    private void SetShown(bool show)
    {
        _track.enabled = show;
        _fill.enabled = show;
    }
}
