/*
 * Serializable set of tuning values for a death sequence: camera, thrown body, impact frames, slow
 * motion, shake and screen effects. It holds no logic, and its Tooltip attributes carry the notes
 * on units and meaning.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerDeathCamSettings
{
    [Tooltip("реальные секунды до экрана смерти, пауза не считается")]
    public float duration = 2.5f;

    [Tooltip("раньше пропуск не срабатывает чтобы зажатая стрельба не проскочила")]
    public float skipDelay = 0.5f;

    [Tooltip("сколько камера кувыркается вместе с кубом")]
    public float tumbleTime = 0.4f;
    public float lookSharpness = 6;

    [Tooltip("за сколько доворот разгоняется до полной скорости")]
    public float lookBlendIn = 0.3f;

    [Tooltip("крен головы лежащего тела")]
    public float roll = 12;
    [Header("Body")]
    public float size = 0.35f;
    public float mass = 1;

    /// <summary>
    /// Under the tooltip's up-to-double rule, the default 5 gives a push between 5 and 10.
    /// </summary>
    [Tooltip("минимальный толчок от удара без импульса, большой урон толкает до двух раз сильнее")]
    public float hitPush = 5;

    /// <summary>
    /// Using the tooltip's range, an explosion HitForce of 25 to 50 times 0.35 gives about 8.75 to
    /// 17.5 of body speed, below the maxSpeed of 20.
    /// </summary>
    [Tooltip("доля импульса атаки в скорость тела, у взрывов HitForce 25-50")]
    public float attackImpulse = 0.35f;

    [Tooltip("взрыв всегда подкидывает хотя бы под таким наклоном вверх, 0 по земле 1 строго вверх")]
    public float explosionMinUp = 0.4f;
    public float upPush = 2.5f;

    [Tooltip("потолок скорости тела, скорость игрока в момент смерти тоже переходит в тело")]
    public float maxSpeed = 20;

    [Tooltip("рад в секунду")]
    public float spin = 8;

    /// <summary>
    /// By default the first frame shows the background sprite as it is with a red picture, and the
    /// second swaps to a red background with a black picture.
    /// </summary>
    [Header("ImpactFrames")]
    [Tooltip("хитстоп с кадрами как в аниме, время стоит пока они идут, реальные секунды")]
    public float impactFirstTime = 0.12f;

    [Tooltip("умножается на спрайт DeathImpactBg, белый показывает его как есть")]
    public Color impactFirstBackground = Color.white;
    public Color impactFirstPicture = new(1, 0.1f, 0.1f, 1);
    public float impactSecondTime = 0.07f;
    public Color impactSecondBackground = new(1, 0.1f, 0.1f, 1);
    public Color impactSecondPicture = Color.black;

    [Header("SlowMo")]
    public float slowMoScale = 0.25f;

    [Tooltip("реальные секунды возврата к нормальному времени")]
    public float slowMoRestore = 2.4f;

    [Header("Shake")]
    [Tooltip("резкий удар в градусах, для сравнения тряска от убийства врага 5.5")]
    public float shakeKick = 14;
    public float shakeFreq = 18;

    /// <summary>
    /// Under the tooltip's rule, the defaults make the kick last 28 / 18 ≈ 1.56 seconds.
    /// </summary>
    [Tooltip("длина удара это отскоки деленные на частоту")]
    public int shakeBounces = 28;

    [Tooltip("гул после удара в градусах")]
    public float shakeRumble = 6;
    public float shakeRumbleTime = 3.2f;

    [Header("ScreenTint")]
    [Tooltip("вспышка на весь экран в момент смерти, альфа это ее плотность")]
    public Color flashColor = new(0.4f, 0, 0, 0.7f);

    [Tooltip("реальные секунды пока вспышка держится целиком")]
    public float flashHold = 0.2f;

    [Tooltip("за сколько реальных секунд вспышка потом переходит в заливку")]
    public float flashTime = 0.35f;

    [Tooltip("заливка после вспышки, альфа это пик пульсации")]
    public Color tintColor = new(0.3f, 0f, 0f, 0.7f);

    [Tooltip("альфа заливки между ударами пульса")]
    public float pulseMinAlpha = 0.32f;

    /// <summary>
    /// At 1.2 beats per second, one pulse takes about 0.83 seconds and swings alpha between 0.32
    /// and the tint's peak of 0.7.
    /// </summary>
    [Tooltip("ударов пульса в секунду")]
    public float pulseRate = 1.2f;

    [Tooltip("сколько реальных секунд держится заливка")]
    public float tintHold = 2.5f;

    [Tooltip("за сколько он потом гаснет")]
    public float tintFade = 1;

    [Header("ScreenBlood")]
    [Tooltip("сколько капель крови на экране в момент удара, случайно от min до max")]
    public int bloodMin = 3;
    public int bloodMax = 6;

    /// <summary>
    /// Because the sprites are white, a drop's color is exactly bloodColor: a dark red at 0.9
    /// alpha.
    /// </summary>
    [Tooltip("спрайты белые так что цвет и альфа целиком отсюда")]
    public Color bloodColor = new(0.45f, 0, 0, 0.9f);
}
