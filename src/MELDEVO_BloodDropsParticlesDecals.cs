/*
 * Stamps blood decals where drops land on near-flat, upward-facing surfaces on the Default layer.
 * For each collision, the events for the hit object are read into a reused list, and one particle
 * is emitted into ParticleDecalSystem at each intersection point.
 */
using System.Collections.Generic;
using UnityEngine;

public class MELDEVO_BloodDropsParticlesDecals : MonoBehaviour
{
    public ParticleSystem ParticleDecalSystem;
    
    private ParticleSystem _particleSystem;
    private readonly List<ParticleCollisionEvent> _collisionEvents = new List<ParticleCollisionEvent>();

    void OnParticleCollision(GameObject other)
    {
        if (other.layer!=LayerMask.NameToLayer("Default"))
        {
            return;
        }
        
        if (_particleSystem is null)
        {
            _particleSystem = this.GetComponent<ParticleSystem>();
        }

        if (_particleSystem==null)
        {
            Debug.LogError("Particle System can't be found on " + other.name);
            return;
        }
        int numCollisionEvents = _particleSystem.GetCollisionEvents(other, _collisionEvents);
        for (int i = 0; i < numCollisionEvents; i++)
        {
            // A dot product above 0.9 means the normal is within roughly 26 degrees of straight
            // up. The first steeper event ends the loop for this object.
            if (Vector3.Dot(_collisionEvents[i].normal, Vector3.up) <= 0.9f)
            {
                return;
            }

            ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
            emitParams.position = _collisionEvents[i].intersection;
            ParticleDecalSystem.Emit(emitParams, 1);
        }
    }
}
