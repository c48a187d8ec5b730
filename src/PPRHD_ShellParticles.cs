using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class PPRHD_ShellParticles : MonoBehaviour
{
    // базовая скорость выброса гильзы
    [SerializeField] private float _speed = 3f;
    // случайный разброс скорости относительно базовой (0 = без случайности, 1 = от 0 до 2x)
    [Range(0f, 1f)]
    [SerializeField] private float _speedRandom = 0.25f;
    // разброс направления выброса (0 = строго по заданному направлению, больше = сильнее случайный вектор)
    [SerializeField] private float _spread = 0.2f;
    // доля скорости оружия, с которой вылетает гильза (0 = своя скорость, 1 = полная скорость оружия)
    [Range(0f, 1f)]
    [SerializeField] private float _inheritVelocity = 1f;
    // на сколько градусов гильза при вылете может отклониться от разворота плоской стороной к камере
    [Tooltip("на сколько градусов гильза при вылете может отклониться от разворота плоской стороной к камере")]
    [SerializeField] private float _faceWobble = 20f;
    // ниже этой скорости гильза считается лежащей и кладётся плашмя
    [Tooltip("ниже этой скорости гильза считается лежащей и кладётся плашмя")]
    [SerializeField] private float _restSpeed = 0.4f;
    // градусов в секунду с которыми упавшая гильза ложится плашмя
    [Tooltip("градусов в секунду с которыми упавшая гильза ложится плашмя")]
    [SerializeField] private float _layDownSpeed = 900f;
    private ParticleSystem _particles;
    private ParticleSystem.Particle[] _buffer;
    private ParticleSystem.EmitParams _emitParams;
    // укладка по земле включена до конца жизни последней выпущенной гильзы
    private float _flattenUntil;

    private void Awake()
    {
        _particles = GetComponent<ParticleSystem>();
        // Sized to maxParticles once, so GetParticles fills it every frame without allocating.
        _buffer = new ParticleSystem.Particle[_particles.main.maxParticles];
    }

    public void Eject(Vector3 position, Vector3 direction, Vector3 baseVelocity, Vector3 viewer)
    {
        Vector3 spreadDir = (direction.normalized + Random.insideUnitSphere * _spread).normalized;
        // Example: a speed of 3 with 0.25 randomness gives 2.25 to 3.75.
        float speed = _speed * Random.Range(1f - _speedRandom, 1f + _speedRandom);
        // первый разворот максимально плоской стороной к зрителю, с лёгким постоянным wobble
        Vector3 toViewer = viewer - position;
        // LookRotation needs a non-zero vector, so a viewer at the emit point falls back to facing
        // against the throw.
        if (toViewer.sqrMagnitude < 0.0001f)
        {
            toViewer = -spreadDir;
        }
        Vector3 facing = Quaternion.LookRotation(toViewer).eulerAngles;
        facing.x += Random.Range(-_faceWobble, _faceWobble);
        facing.y += Random.Range(-_faceWobble, _faceWobble);
        // The roll is fully random; only pitch and yaw get the limited wobble.
        facing.z = Random.Range(0f, 360f);

        _emitParams.position = position;
        _emitParams.velocity = baseVelocity * _inheritVelocity + spreadDir * speed;
        _emitParams.rotation3D = facing;
        _particles.Emit(_emitParams, 1);
        // Uses the longest possible lifetime, so flattening keeps running until the last emitted
        // shell can have expired.
        _flattenUntil = Time.time + _particles.main.startLifetime.constantMax;
    }

    private void Update()
    {
        // Skips the particle readback entirely once no shell can still be alive.
        if (Time.time > _flattenUntil)
        {
            return;
        }

        int count = _particles.GetParticles(_buffer);
        float restSpeedSqr = _restSpeed * _restSpeed;
        // Example: 900 degrees per second at 60 fps turns 15 degrees per frame, so a 90 degree
        // tilt settles in 6 frames.
        float maxStep = _layDownSpeed * Time.deltaTime;
        bool changed = false;

        for (int i = 0; i < count; i++)
        {
            // летящая гильза сохраняет свой разворот
            if (_buffer[i].velocity.sqrMagnitude > restSpeedSqr)
            {
                continue;
            }
            // упавшая гильза плавно кладётся плашмя: наклон вокруг локальной оси X до плоского
            Vector3 rotation = _buffer[i].rotation3D;
            if (Mathf.Approximately(rotation.x, -90f))
            {
                continue;
            }
            rotation.x = Mathf.MoveTowardsAngle(rotation.x, -90f, maxStep);
            _buffer[i].rotation3D = rotation;
            changed = true;
        }

        if (changed)
        {
            // Writes back only when some rotation changed.
            _particles.SetParticles(_buffer, count);
        }
    }
}
