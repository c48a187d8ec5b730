/*
 * Passes collision-enter events to the nearest ICollisionsReceiver on this object or a parent,
 * found on the first collision and then cached.
 */
using UnityEngine;

public class CollisionsProvider : BaseBehaviour
{
    private ICollisionsReceiver _receiver;

    private void OnCollisionEnter(Collision other)
    {
        if (_receiver == null)
        {
            _receiver = GetComponentInParent<ICollisionsReceiver>();
        }
        
        _receiver?.OnCollisionEnter(other);
    }
}
