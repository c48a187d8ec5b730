using UnityEngine;

/// <summary>
/// Доворачивает FP-модель к точке. Меняет локальный поворот в LateUpdate поверх анимации:
/// держит поворот hold секунд после TurnTo, затем плавно возвращается к базовому повороту
/// и выключается. Угол ограничен долей share и потолком maxAngle.
/// </summary>
public class PPRHD_FPViewmodelTurn : MonoBehaviour
{
    [System.Serializable]
    public struct Settings
    {
        /// <summary>Доля угла до точки, на которую поворачивается модель.</summary>
        public float share;
        public float maxAngle;
        /// <summary>Сколько секунд держать поворот после TurnTo.</summary>
        public float hold;
        public float sharpness;
    }

    private Quaternion _baseRotation;
    private Vector3 _point;
    private Settings _settings;
    private float _holdUntil;

    void Awake()
    {
        _baseRotation = transform.localRotation;
        // LateUpdate runs only while a turn is active or easing back.
        enabled = false;
    }

    public void TurnTo(Vector3 point, Settings settings)
    {
        _point = point;
        _settings = settings;
        _holdUntil = Time.time + settings.hold; // перезапуск задержки при каждом вызове
        enabled = true;
    }

    public void ResetNow()
    {
        // MinValue makes holding false on every later frame.
        _holdUntil = float.MinValue;
        transform.localRotation = _baseRotation; // мгновенно, без слерпа
        enabled = false;
    }

    void LateUpdate()
    {
        bool holding = Time.time < _holdUntil;
        Quaternion target = holding ? TurnRotation() : _baseRotation;
        // Frame-rate independent easing. Sharpness 10 at 60 fps gives t = 1 − e^(−0.167) ≈ 0.15
        // per frame.
        float t = 1f - Mathf.Exp(-_settings.sharpness * Time.deltaTime);
        transform.localRotation = Quaternion.Slerp(transform.localRotation, target, t);
        // Within 0.01° of base, the model snaps home and stops updating.
        if (!holding && Quaternion.Angle(transform.localRotation, _baseRotation) < 0.01f)
        {
            transform.localRotation = _baseRotation;
            enabled = false;
        }
    }

    /// <summary>
    /// Поворот к точке в пространстве родителя: азимут и высота в градусах, умноженные
    /// на share и ограниченные по величине maxAngle.
    /// </summary>
    private Quaternion TurnRotation()
    {
        Vector3 deltaPos = _point - transform.position;
        Vector3 localPos = transform.parent.InverseTransformDirection(deltaPos);
        // A point at the model's own position gives no turn.
        if (localPos.sqrMagnitude < 0.0001f)
        {
            return _baseRotation;
        }
        float azimuthPending = Mathf.Atan2(localPos.x, localPos.z) * Mathf.Rad2Deg;
        float horiz = new Vector2(localPos.x, localPos.z).magnitude;
        // Negated because a positive Euler x pitches down in Unity, so a point above gives an
        // upward turn.
        float pitchPending = -Mathf.Atan2(localPos.y, horiz) * Mathf.Rad2Deg;
        // Pitch 30 and azimuth 40 with share 0.5 give (15, 20), magnitude 25; maxAngle 10 scales
        // that to (6, 8).
        Vector2 ang = Vector2.ClampMagnitude(new Vector2(pitchPending, azimuthPending) * _settings.share, _settings.maxAngle);
        Quaternion localDelta = Quaternion.Euler(ang.x, ang.y, 0f);
        return _baseRotation * localDelta;
    }
}
