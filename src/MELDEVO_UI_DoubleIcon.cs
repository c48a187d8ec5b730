/*
 * A UI mesh effect that redraws an icon's graphic as layered copies, following a Look from
 * MELDEVO_UI_DoubleIconLayout. Apply is the entry point: it attaches the component when needed.
 * Set then picks the look and mode, and either snaps or tweens two values. _slide moves the main
 * layer from the original vertices to its layout place, and _backAlpha sets the opacity of the
 * background layers. Each change marks the vertices dirty, so ModifyMesh rebuilds the mesh. A
 * Single mode with both values at 0 leaves the original mesh untouched.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Вид иконки и переход одиночка / двойное.
///
/// Одиночное оружие - обычная иконка: без компонента и без вершинного шейдера.
/// </summary>
[RequireComponent(typeof(Graphic))]
public class MELDEVO_UI_DoubleIcon : BaseMeshEffect
{
    /// <summary>
    /// Shared scratch buffers for all instances, cleared at the start of each ModifyMesh call.
    /// Their contents are only meaningful within one call.
    /// </summary>
    private static readonly List<UIVertex> _source = new List<UIVertex>(64);
    private static readonly List<UIVertex> _result = new List<UIVertex>(128);

    /// <summary>
    /// Holds every enabled instance: added in OnEnable and removed in OnDisable.
    /// </summary>
    private static readonly HashSet<MELDEVO_UI_DoubleIcon> Live = new HashSet<MELDEVO_UI_DoubleIcon>();

    public enum Mode
    {
        Single,
        Unlocked,
        Double
    }

    private PPRHD_weapon_type _weapon;
    private MELDEVO_UI_DoubleIconLayout.Look _look;
    private Mode _mode;

    /// <summary>
    /// At 0 the main layer sits on the original vertices; at 1 it sits fully at its layout
    /// position.
    /// </summary>
    private float _slide;
    private float _backAlpha;

    private Tween _fade;
    private Tween _punchTween;

    /// <summary>
    /// Вид по признакам оружия.
    /// </summary>
    public static Mode ModeOf(bool doubled, bool unlocked)
    {
        // doubled takes priority: a weapon that is both doubled and unlocked gets Double.
        if (!doubled)
            return unlocked ? Mode.Unlocked : Mode.Single;

        return Mode.Double;
    }

    /// <summary>
    /// Ставит вид иконке. Иконка без эффекта получает его только при неодиночном виде.
    /// </summary>
    public static void Apply(Image icon, PPRHD_weapon_type weapon, Mode mode, bool animate = false)
    {
        if (icon == null)
            return;

        if (!icon.TryGetComponent(out MELDEVO_UI_DoubleIcon doubleIcon))
        {
            // A Single icon without the component has nothing to draw, so no component is added
            // for it.
            if (mode == Mode.Single)
                return;

            doubleIcon = icon.gameObject.AddComponent<MELDEVO_UI_DoubleIcon>();
            // DontSave keeps the runtime-added component from being saved with the scene or
            // prefab.
            doubleIcon.hideFlags = HideFlags.DontSave;
        }

        doubleIcon.Set(weapon, mode, animate);
    }

    /// <summary>
    /// Новый вид: раскладка перечитывается только при смене оружия;
    /// переход - слайд, затемнение фона, толчок по размеру.
    /// </summary>
    public void Set(PPRHD_weapon_type weapon, Mode mode, bool animate = false)
    {
        // _look is null on the first call, which forces the look to load even if weapon equals the
        // default field value.
        bool lookChanged = _look == null || weapon != _weapon;
        if (lookChanged)
        {
            _weapon = weapon;
            _look = MELDEVO_UI_DoubleIconLayout.Get(weapon);
        }

        // In the same mode, values are re-snapped only when the look changed, since a new look can
        // carry a different UnlockedBackAlpha. Otherwise the call returns and any running fade
        // continues.
        if (mode == _mode)
        {
            if (lookChanged)
                SnapTo(mode);

            return;
        }

        _mode = mode;
        StopFade();

        // Tweening is only possible while the component is active and enabled; otherwise the
        // values jump to the end state.
        if (animate && isActiveAndEnabled)
        {
            // От текущих положений, не от крайних: переход в полёте подхватывает
            // слои, которые ещё не успели доехать или погаснуть
            float fromSlide = _slide;
            float fromAlpha = _backAlpha;
            float toSlide = SlideOf(mode);
            float toAlpha = BackAlphaOf(mode);

            float t = 0f;
            // A local t is tweened from 0 to 1, and both values are lerped from it.
            // SetUpdate(true) runs the tween on unscaled time, and SetTarget(this) links the tween
            // to this component.
            _fade = DOTween.To(() => t, value =>
            {
                t = value;
                _slide = Mathf.Lerp(fromSlide, toSlide, t);
                _backAlpha = Mathf.Lerp(fromAlpha, toAlpha, t);
                Redraw();
            }, 1f, _look.FadeDuration)
                .SetEase(Ease.OutQuad)
                .SetUpdate(true)
                .SetTarget(this);

            Punch();
        }
        else
        {
            SnapTo(mode);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Live.Add(this);
    }

    protected override void OnDisable()
    {
        // Disabling ends the punch at its final scale, kills the fade, and puts the values at the
        // current mode's end state, so re-enabling never resumes halfway.
        Live.Remove(this);
        StopPunch();
        StopFade();

        // Сразу в конечный вид текущего режима
        _slide = SlideOf(_mode);
        _backAlpha = BackAlphaOf(_mode);

        base.OnDisable();
    }

    protected override void OnDestroy()
    {
        StopPunch();
        StopFade();
        base.OnDestroy();
    }

    /// <summary>
    /// Вершины графики копируются по слоям раскладки: последний слой - основной,
    /// прочие - фоновые.
    /// </summary>
    public override void ModifyMesh(VertexHelper vh)
    {
        // The effect skips the mesh when there are no copies, or when the main layer is unslid and
        // the background is invisible. In that case the graphic draws as usual.
        if (!this.IsActive() || _look == null || _look.Copies.Count == 0
            || (_slide <= 0f && _backAlpha <= 0f))
            return;

        _source.Clear();
        _result.Clear();
        // The stream is a triangle list, which matches the AddUIVertexTriangleStream call used to
        // write the result back.
        vh.GetUIVertexStream(_source);

        Rect icon = graphic.rectTransform.rect;
        int last = _look.Copies.Count - 1;

        for (int i = 0; i <= last; i++)
        {
            // Основной слой выезжает на место по _slide, фоновые стоят на месте
            // и проявляются по _backAlpha
            float reveal = i == last ? _slide : 1f;
            float alpha = i == last ? 1f : _backAlpha;
            if (alpha <= 0f)
                continue;

            Color tint = _look.Copies[i].Color;

            for (int v = 0; v < _source.Count; v++)
            {
                UIVertex vertex = _source[v];

                // Map gives the vertex's layout position for layer i. The lerp then places it
                // between the original and that target, so a reveal of 0.5 puts it halfway.
                Vector3 target = _look.Map(i, vertex.position, icon);
                vertex.position = Vector3.LerpUnclamped(vertex.position, target, reveal);

                // The vertex color is multiplied by the layer tint, and alpha is scaled again for
                // background fading.
                Color color = (Color)vertex.color * tint;
                color.a *= alpha;
                vertex.color = color;

                _result.Add(vertex);
            }
        }

        // The original triangles are replaced, so the icon appears only through its copies.
        vh.Clear();
        vh.AddUIVertexTriangleStream(_result);
    }

    private static float SlideOf(Mode mode) =>
        mode != Mode.Single ? 1f : 0f;

    /// <summary>
    /// Unlocked uses the look's partial background alpha, which defaults to 0.35, or 0 when no look
    /// is set.
    /// </summary>
    private float BackAlphaOf(Mode mode) =>
        mode switch
        {
            Mode.Double => 1f,
            Mode.Unlocked when _look != null => _look.UnlockedBackAlpha,
            _ => 0f
        };

    private void SnapTo(Mode mode)
    {
        _slide = SlideOf(mode);
        _backAlpha = BackAlphaOf(mode);
        Redraw();
    }

    private void Redraw()
    {
        if (graphic != null)
            graphic.SetVerticesDirty();
    }

    private void Punch()
    {
        StopPunch();
        _punchTween = transform
            .DOPunchScale(Vector3.one * _look.Punch, _look.PunchDuration, _look.PunchVibrato, _look.PunchElasticity)
            .SetUpdate(true)
            .SetTarget(this);
    }

    private void StopPunch()
    {
        // Complete jumps the punch to its end, so the scale returns to where it started.
        if (_punchTween is { } tween && tween.IsActive())
            tween.Complete();

        _punchTween = null;
    }

    private void StopFade()
    {
        // The fade is killed rather than completed; callers set _slide and _backAlpha themselves
        // right after.
        if (_fade is { } tween && tween.IsActive())
            tween.Kill();

        _fade = null;
    }
}
