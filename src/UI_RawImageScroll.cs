/*
 * Scrolls a RawImage's texture by moving its uvRect origin each frame at a set UV speed, keeping
 * the width and height as first read.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class UI_RawImageScroll : MonoBehaviour
{
    [Header("Scroll speed in UV units per second")]
    public Vector2 scrollSpeed = new Vector2(0.2f, 0f);

    [Header("Use unscaled time (ignores Time.timeScale)")]
    public bool useUnscaledTime = true;

    private RawImage _rawImage;
    private Rect _uvRect;

    void Awake()
    {
        _rawImage = GetComponent<RawImage>();
        // Rect is a struct, so it is copied here, edited in Update and written back in full.
        _uvRect = _rawImage.uvRect;
    }

    void Update()
    {
        float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        _uvRect.x += scrollSpeed.x * dt;
        _uvRect.y += scrollSpeed.y * dt;
        // Repeat wraps each value into [0, 1). At 0.2 per second, an x of 0.95 after a 0.5 second
        // step becomes 1.05, which is stored as 0.05.
        _uvRect.x = Mathf.Repeat(_uvRect.x, 1f);
        _uvRect.y = Mathf.Repeat(_uvRect.y, 1f);
        _rawImage.uvRect = _uvRect;
    }
}
