using TMPro;
using UnityEngine;

/// <summary>
/// Ransom text: renders its label with per-letter "cut from a magazine" jitter. Put this on a
/// GameObject that also has a TMP_Text. Re-applies every time TMP regenerates the text mesh.
/// </summary>
[ExecuteAlways]
[DisallowMultipleComponent]
[RequireComponent(typeof(TMP_Text))]
public class PPRHD_UI_RansomText : MonoBehaviour
{
    [Tooltip("change to get a different layout of the same text")]
    [SerializeField] private int _seed = 12345;
    [Header("Scale")]
    [SerializeField] private Vector2 _scaleRange = new Vector2(0.85f, 1.2f);
    [Tooltip("extra independent x/y stretch so letters look cut unevenly")]
    [SerializeField, Range(0f, 0.5f)] private float _stretch = 0.1f;
    [Header("Rotation")]
    [SerializeField, Range(0f, 45f)] private float _maxRotation = 12f;
    [Header("Offset")]
    [Tooltip("max offset in fractions of letter height")]
    [SerializeField] private Vector2 _maxOffset = new Vector2(0.05f, 0.12f);

    private TMP_Text _text;

    private void OnEnable()
    {
        _text = GetComponent<TMP_Text>();
        TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);
        _text.ForceMeshUpdate(); // picks up serialize-time value changes while disabled
    }

    private void OnDisable()
    {
        TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChanged);
        if (_text != null) _text.ForceMeshUpdate(); // put the text back to normal
    }

    // picks up inspector changes to any setting
    private void OnValidate()
    {
        if (_text == null) return;
        // Forces regeneration, so TEXT_CHANGED fires and Apply reruns with the new settings.
        _text.havePropertiesChanged = true;
        _text.SetVerticesDirty();
    }

    [ContextMenu("Randomize Seed")]
    private void RandomizeSeed()
    {
        _seed = Random.Range(int.MinValue, int.MaxValue);
        OnValidate();
    }

    private void OnTextChanged(Object obj)
    {
        // The event fires for every TMP text in the scene, so only this component's text is
        // handled.
        if (obj != _text) return;
        Apply();
    }

    private void Apply()
    {
        var textInfo = _text.textInfo;
        // Invisible characters such as spaces have no quad and are skipped.
        for (var i = 0; i < textInfo.characterCount; i++)
        {
            var charInfo = textInfo.characterInfo[i];
            if (!charInfo.isVisible) continue;

            // Vertices are changed in place. This relies on running once per fresh mesh; a second
            // pass would stack the jitter.
            var verts = textInfo.meshInfo[charInfo.materialReferenceIndex].vertices;
            var vIndex = charInfo.vertexIndex;
            var height = charInfo.ascender - charInfo.descender;
            // Vertices 0 and 2 are opposite corners of the letter quad, so their midpoint is its
            // center.
            var center = (verts[vIndex] + verts[vIndex + 2]) * 0.5f;

            // Each property uses its own Rand channel, so changing one setting does not reshuffle
            // the others. With range 0.85–1.2 and Rand 0.5, scale is 1.025.
            var baseScale = Mathf.Lerp(_scaleRange.x, _scaleRange.y, Rand(i, 0));
            // Stretch 0.1 varies each axis between 0.9 and 1.1 times baseScale.
            var sx = baseScale * (1f + (Rand(i, 1) * 2f - 1f) * _stretch);
            var sy = baseScale * (1f + (Rand(i, 2) * 2f - 1f) * _stretch);
            var rotate = (Rand(i, 3) * 2f - 1f) * _maxRotation;
            // Scaled by letter height so the jitter follows font size. Height 40 with y 0.12 gives
            // up to ±4.8.
            var offset = new Vector3(
                (Rand(i, 4) * 2f - 1f) * _maxOffset.x * height,
                (Rand(i, 5) * 2f - 1f) * _maxOffset.y * height, 0f);

            // Applied relative to the center, so each letter rotates and scales about itself
            // rather than the text origin.
            var transform = Matrix4x4.TRS(offset, Quaternion.Euler(0f, 0f, rotate), new Vector3(sx, sy, 1f));
            for (var c = 0; c < 4; c++)
                verts[vIndex + c] = transform.MultiplyPoint3x4(verts[vIndex + c] - center) + center;
        }
        // upload the moved vertex positions only
        _text.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices);
    }

    /// <summary>
    /// Stateless hash, deterministic per (index, channel) so it never flickers between frames.
    /// </summary>
    private float Rand(int index, int channel)
    {
        // The multiplications wrap on overflow. Output depends only on seed, index and channel.
        var h = _seed * unchecked((int)0x9E3779B1) ^ index * unchecked((int)0x85EBCA77)
                                                  ^ channel * unchecked((int)0xC2B2AE3D);
        h = (h ^ (int)((uint)h >> 16)) * unchecked((int)0x7FEB352D);
        h = (h ^ (int)((uint)h >> 15)) * unchecked((int)0x846CA68B);
        // The low 24 bits over 2^24 − 1 give a value from 0 to 1 inclusive.
        return ((uint)(h ^ (int)((uint)h >> 16)) & 0xFFFFFF) / 16777215f;
    }
}
