/*
 * Sends a particle effect's object back to Pool.Instance once its particle system reports that it
 * stopped, except when the object has a PoolEntry with no container, where nothing happens.
 */
using UnityEngine;

public class MELDEVO_ParticlePool : BaseBehaviour, IPoolablePPRHD
{
    [SerializeField] private ParticleSystem _mainParticleSystem;
    public bool DespawnOnDisable;
    
    protected override void Construct()
    {
        base.Construct();
        _mainParticleSystem = GetComponent<ParticleSystem>();
    }

    public void OnParticleSystemStopped()
    {
        OnDespawned();
    }

    public void OnDespawned()
    {
        if (TryGetComponent(out PoolEntry entry) && !entry.Container)
        {
            return;
        }
        
        Pool.Instance.Despawn(gameObject);
    }
}
