/*
 * A pooled shell casing that is counted as gore. StartDestroying despawns it at once, so a soft
 * cleanup removes it immediately: velocities are zeroed, particles stop, it leaves its counter,
 * IsDestroying is reset and the pool takes it back. OnEnable replays its particles each time it is
 * reused.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class PPRHD_Shell : MonoBehaviour, PPRHD_GoreObject, IPoolablePPRHD
{
    [Inject]
    private PPRHD_GoreManager goreManager;

    private Rigidbody rb;

    [field:SerializeField]
    public PPRHD_GoreType GoreObjectType { get; set; }
    public bool IsDestroying { get; set; }

    [SerializeField] 
    private List<ParticleSystem> particleSystems;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void OnEnable()
    {
        particleSystems.ForEach(x =>
        {
            x.Play(); 
        });
    }
    
    public void OnDestroy()
    {
        // Covers the case where the casing is destroyed without going through the pool.
        PPRHD_GoreManager.TryRemoveGoreObjectIfContainsInAnyGoreCounter(this);
    }
    
    public void StartDestroying()
    {
        OnDespawned();
    }
    
    public void OnDespawned()
    {
        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        particleSystems.ForEach(x =>
        {
            x.Stop(); 
        });
        
        PPRHD_GoreManager.TryRemoveGoreObjectIfContainsInAnyGoreCounter(this);
        IsDestroying = false;
        Pool.Instance.Despawn(gameObject);
    }
}
