/*
 * Particle cloud that rides an aggro enemy's centre transform while that enemy is mad or has a
 * target override. Spawn skips enemies that already carry one, and Attach fits its world size to
 * the body. Update releases the cloud once the enemy is gone, dead or calm. Release detaches it in
 * place and stops emission, so particles can fade instead of vanishing.
 */
using UnityEngine;

public class PPRHD_RageCloud : MonoBehaviour
{
    const float MIN_SIZE = 0.6f;
    const float MAX_SIZE = 4f;

    AI.Behaviours.AggroEnemy _enemy;
    ParticleSystem _particles;
    bool _isOnEnemy;
    bool _isStopping;

    /// <summary>
    /// An enemy never gets more than one cloud, because any existing child cloud blocks a new one.
    /// </summary>
    public static void Spawn(PPRHD_RageCloud prefab, AI.Behaviours.AggroEnemy enemy)
    {
        if (enemy.GetComponentInChildren<PPRHD_RageCloud>())
        {
            return;
        }

        Instantiate(prefab, enemy.CenterTransform).Attach(enemy);
    }

    private void Awake()
    {
        _particles = GetComponent<ParticleSystem>();
    }

    private void Attach(AI.Behaviours.AggroEnemy enemy)
    {
        _enemy = enemy;
        _isOnEnemy = true;

        var parent = transform.parent;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;

        // Dividing by the parent's scale keeps the world size. For example, BodyRadius 0.2 gives
        // 0.4, clamped to 0.6, and under a parent scale of 2 the local scale becomes 0.3.
        var size = Mathf.Clamp(enemy.BodyRadius * 2, MIN_SIZE, MAX_SIZE);
        transform.localScale = Vector3.one * (size / Mathf.Max(parent.lossyScale.x, 0.01f));
    }

    private void Update()
    {
        if (!_isOnEnemy || _isStopping)
        {
            return;
        }

        if (_enemy && !_enemy.Health.IsDead && (_enemy.IsMad || _enemy.HasTargetOverride))
        {
            return;
        }

        Release();
    }

    /// <summary>
    /// Guarded so a second call does nothing. Detaching keeps world position; without a particle
    /// system the object is destroyed at once.
    /// </summary>
    public void Release()
    {
        if (_isStopping)
        {
            return;
        }

        _isStopping = true;
        transform.SetParent(null, true);

        if (_particles)
        {
            _particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
