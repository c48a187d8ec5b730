using DG.Tweening;
using UnityEngine;

/// <summary>
/// Защита от туннелирования: если центр масс за один физ-шаг смещается
/// сквозь коллайдер из wallMask — откат в позицию с прошлого шага.
/// Кинематические тела (например, анимированные двери) считаются стенами.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PPRHD_AntiTunneling : MonoBehaviour
{
    // скачок центра масс за кадр сильнее этого — телепорт, запоминаем место,
    // а не пытаемся добирать шага за шагом.
    [SerializeField] private float teleportDistance = 10f;

    // слои стен, против которых ловим смещение; по умолчанию —
    // Default, динамика и двери.
    [SerializeField] private LayerMask wallMask;

    private Rigidbody _rb;
    private Vector3 _lastValidPosition;
    private Quaternion _lastValidRotation;
    private Vector3 _lastValidCenter;

    // Только трассировка, сборка мусора не нужна.
    private static readonly RaycastHit[] Hits = new RaycastHit[16];

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        // A mask of zero means nothing was set in the inspector, so fall back to the Default,
        // PPRHD_Dynamic and PPRHD_Doors layers.
        if (wallMask == 0)
            wallMask = LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_Doors");
    }

    private void OnEnable()
    {
        // После пула/восстановления позиция могла прыгнуть —
        // не пытаться «догонять» невидимый телепорт.
        ResetTracking();
    }

    /// <summary>
    /// Запомнить текущее место без проверки — после сейва/телепорта,
    /// чтобы FixedUpdate не принял телепорт за тоннель и не откатил.
    /// </summary>
    public void ResetTracking()
    {
        if (_rb == null) _rb = GetComponent<Rigidbody>();
        _lastValidPosition = transform.position;
        _lastValidRotation = transform.rotation;
        // The centre of mass is in local space, so rotate it into world space before adding it.
        // This must match Center() so the next step's delta starts at zero.
        _lastValidCenter = _lastValidPosition + _lastValidRotation * _rb.centerOfMass;
    }

    private Vector3 Center() => _rb.position + _rb.rotation * _rb.centerOfMass;

    private void FixedUpdate()
    {
        // Кинематика и твины — не физика, только сбросить отслеживание.
        if (_rb.isKinematic || DOTween.IsTweening(_rb))
        {
            ResetTracking();
            return;
        }

        var center = Center();
        var delta = center - _lastValidCenter;
        var dist = delta.magnitude;
        // The stored centre is not updated here, so slow creep builds up until it is 0.01 or more
        // from the last stored centre, and then it is checked.
        if (dist < 0.01f) return;

        if (dist > teleportDistance)
        {
            // Телепорт: запомнить новое место, сброс.
            ResetTracking();
            return;
        }

        // Dividing by dist is safe because dist is at least 0.01 here. delta / dist is the unit
        // direction of travel.
        if (FindWall(_lastValidCenter, delta / dist, dist, out var wallHit))
        {
            RollBack(wallHit);
            return;
        }

        // Стены на пути нет — запомнить текущее место.
        _lastValidPosition = _rb.position;
        _lastValidRotation = _rb.rotation;
        _lastValidCenter = center;
    }

    /// <summary>
    /// Ближайшее попадание по wallMask на пути — без себя, своих детей
    /// и динамических (некинематических) тел; кинематические тела,
    /// например двери, считаются стенами. Триггеры игнорируются.
    /// </summary>
    private bool FindWall(Vector3 from, Vector3 dir, float dist, out RaycastHit wallHit)
    {
        // The shared buffer holds 16 hits and drops any beyond that. Results come in no set order,
        // so the loop below searches for the nearest.
        var count = Physics.RaycastNonAlloc(from, dir, Hits, dist, wallMask, QueryTriggerInteraction.Ignore);
        var nearest = float.MaxValue;
        var found = false;
        wallHit = default;

        for (var i = 0; i < count; i++)
        {
            var hit = Hits[i];
            if (!hit.collider) continue;
            if (hit.rigidbody == _rb) continue;
            if (hit.collider.transform.IsChildOf(transform)) continue;
            // Moving bodies are not walls, so a body pushed by another dynamic body is not rolled
            // back.
            if (hit.rigidbody && !hit.rigidbody.isKinematic) continue;

            if (hit.distance < nearest)
            {
                nearest = hit.distance;
                wallHit = hit;
                found = true;
            }
        }

        return found;
    }

    /// <summary>
    /// Вернуть позицию и погасить ровно ту составляющую скорости,
    /// что уводила бочку к стенке (вдоль её нормали).
    /// </summary>
    private void RollBack(RaycastHit wallHit)
    {
        _rb.DOKill();
        _rb.position = _lastValidPosition;
        _rb.rotation = _lastValidRotation;
        // RB.position не сразу синхронизируется с трансформом,
        // поэтому пишем и трансформ.
        transform.SetPositionAndRotation(_lastValidPosition, _lastValidRotation);

        var velocity = _rb.linearVelocity;
        var intoWall = Vector3.Dot(velocity, wallHit.normal);
        // Only the part of the velocity along the normal is removed, and only when it points into
        // the wall. For example, velocity (3,0,-5) with normal (0,0,1) becomes (3,0,0).
        if (intoWall < 0f)
            _rb.linearVelocity = velocity - wallHit.normal * intoWall;

        // Re-measure from the restored pose so the next step's delta starts there.
        _lastValidCenter = Center();
    }
}
