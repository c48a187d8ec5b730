/*
 * Builds and caches, per weapon, the Look data that MELDEVO_UI_DoubleIcon draws with. Get loads a
 * prefab from Resources named by the weapon. Build turns each enabled, active Image in the prefab
 * into a Copy whose matrix maps a point from root-centered space into that image's placement.
 * Pistol, and any weapon without a prefab, share one default look. The cache is static and is
 * cleared at SubsystemRegistration, so each play session starts empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Раскладка слоёв двойной иконки - в префабе (Resources/UI/AkimboIcons/AkimboIcon_&lt;оружие&gt;).
/// Каждый включённый Image под корнем префаба даёт один слой: его положение,
/// поворот, размер и цвет. Без префаба берётся раскладка по умолчанию.
/// </summary>
[DisallowMultipleComponent]
public class MELDEVO_UI_DoubleIconLayout : MonoBehaviour
{
    /// <summary>
    /// Looks are cached and shared by every icon of a weapon, so changing a field affects all of
    /// them.
    /// </summary>
    public class Look
    {
        /// <summary>
        /// Слои по порядку: последний - основной, прочие - фоновые.
        /// </summary>
        public readonly List<Copy> Copies = new List<Copy>(2);

        /// <summary>
        /// The root size the layout was authored at; Map scales from it to the real icon size.
        /// </summary>
        public Vector2 RootSize = Vector2.one;

        public float UnlockedBackAlpha = 0.35f;

        public float FadeDuration = 0.15f;

        public float Punch = 0.25f;
        public float PunchDuration = 0.3f;
        public int PunchVibrato = 6;
        public float PunchElasticity = 0.5f;

        /// <summary>
        /// Переносит вершину иконки в слой copy с учётом размера иконки.
        /// </summary>
        public Vector3 Map(int copy, Vector3 vertex, Rect icon)
        {
            // For example, with a RootSize of 100x100 and an icon of 50x80, the scale is 0.5. A
            // vertex 10 units right of the icon center becomes (20,0) in layout space, is
            // transformed, and is scaled back by 0.5.
            float scale = Mathf.Min(icon.width / RootSize.x, icon.height / RootSize.y);
            // A zero-sized icon leaves the vertex unchanged and avoids dividing by zero.
            if (scale <= 0f)
                return vertex;

            Vector3 center = icon.center;

            Vector3 local = (vertex - center) / scale;

            Copy part = Copies[copy];
            Vector3 mapped = part.Matrix.MultiplyPoint3x4(local);
            // The vertex keeps its own depth even when the matrix would shift z.
            mapped.z = local.z;

            return center + mapped * scale;
        }
    }

    public struct Copy
    {
        public Matrix4x4 Matrix;
        public Color Color;
    }

    [SerializeField]
    [Range(0f, 1f)]
    private float _unlockedBackAlpha = 0.35f;

    [Header("Switch")]
    [SerializeField]
    private float _fadeDuration = 0.15f;
    [SerializeField]
    private float _punch = 0.25f;
    [SerializeField]
    private float _punchDuration = 0.3f;
    [SerializeField]
    private int _punchVibrato = 6;
    [SerializeField]
    private float _punchElasticity = 0.5f;

    private static readonly Dictionary<PPRHD_weapon_type, Look> _looks = new Dictionary<PPRHD_weapon_type, Look>();

    /// <summary>
    /// Вид для оружия, собирается один раз и кешируется.
    /// </summary>
    public static Look Get(PPRHD_weapon_type weapon)
    {
        if (_looks.TryGetValue(weapon, out Look look))
            return look;

        // Pistol never loads a prefab and always uses the default look.
        var layout = weapon == PPRHD_weapon_type.Pistol
            ? null
            : Resources.Load<MELDEVO_UI_DoubleIconLayout>(ResourcesFolder + weapon);

        // The default is cached too, so a weapon without a prefab is not looked up again until
        // ClearCache.
        look = layout != null ? layout.Build() : DefaultLook;
        _looks[weapon] = look;
        return look;
    }

    public static void ClearCache() => _looks.Clear();

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics() => ClearCache();

    private const string ResourcesFolder = "UI/AkimboIcons/AkimboIcon_";

    private static Look _defaultLook;

    /// <summary>Вид по умолчанию: фоновый слой сдвинут, повёрнут и затемнён, основной - как есть.</summary>
    private static Look DefaultLook
    {
        get
        {
            if (_defaultLook != null)
                return _defaultLook;

            _defaultLook = new Look();
            // The default background copy is offset by 0.1, rotated -12 degrees and tinted 0.7
            // grey. With the default RootSize of 1, a 100x100 icon gets a scale of 100, so it
            // shifts 10 units.
            _defaultLook.Copies.Add(new Copy { Matrix = Matrix4x4.TRS(new Vector3(0.1f, 0.1f, 0f), Quaternion.Euler(0f, 0f, -12f), Vector3.one), Color = new Color(0.7f, 0.7f, 0.7f, 1f) });
            // The main copy is identity and white, so it lands exactly on the original vertices.
            _defaultLook.Copies.Add(new Copy { Matrix = Matrix4x4.identity, Color = Color.white });
            return _defaultLook;
        }
    }

    private Look Build()
    {
        var look = new Look
        {
            UnlockedBackAlpha = _unlockedBackAlpha,
            FadeDuration = _fadeDuration,
            Punch = _punch,
            PunchDuration = _punchDuration,
            PunchVibrato = _punchVibrato,
            PunchElasticity = _punchElasticity
        };

        Rect root = ((RectTransform)transform).rect;
        // A zero-sized root keeps RootSize at (1,1), so Map never divides by zero.
        if (root.width > 0f && root.height > 0f)
            look.RootSize = root.size;

        // Moves the root center to the origin, matching Map's center-relative local space.
        Matrix4x4 toCenter = Matrix4x4.Translate(-(Vector3)root.center);

        // The true argument includes inactive objects, in hierarchy order, so child order sets the
        // layer order and the last image found becomes the main layer. An Image on the root itself
        // is included as well.
        foreach (Image image in GetComponentsInChildren<Image>(true))
        {
            // An image is skipped if it is disabled, or if any object from it up to, but not
            // including, the root is inactive.
            if (!image.enabled || !IsActiveUnderRoot(image.transform))
                continue;

            var copy = (RectTransform)image.transform;
            Rect rect = copy.rect;

            // Вписываем слой по меньшей оси
            float fit = Mathf.Min(rect.width / look.RootSize.x, rect.height / look.RootSize.y);
            if (fit <= 0f)
                continue;

            // Scales root-sized units down by fit, then moves them to the child rect's center in
            // the child's local space.
            Matrix4x4 normalize = Matrix4x4.Translate(rect.center) * Matrix4x4.Scale(new Vector3(fit, fit, 1f));

            look.Copies.Add(new Copy
            {
                Matrix = toCenter * CopyToRoot(copy) * normalize,
                Color = image.color
            });
        }

        return look;
    }

    private Matrix4x4 CopyToRoot(Transform copy)
    {
        Matrix4x4 to = Matrix4x4.identity;
        // Each ancestor's local TRS is multiplied on the left, innermost first. The loop stops
        // before the root, so the root's own transform is excluded.
        for (Transform t = copy; t != null && t != transform; t = t.parent)
            to = Matrix4x4.TRS(t.localPosition, t.localRotation, t.localScale) * to;

        return to;
    }

    private bool IsActiveUnderRoot(Transform copy)
    {
        // The root's own activeSelf is not checked, so an inactive prefab root still counts.
        for (Transform t = copy; t != null && t != transform; t = t.parent)
        {
            if (!t.gameObject.activeSelf)
                return false;
        }

        return true;
    }
}
