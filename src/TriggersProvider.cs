/*
 * Passes trigger-enter events to the nearest ITriggersReceiver on this object or a parent, cached
 * once found.
 */
using UnityEngine;

public class TriggersProvider : BaseBehaviour
{
    private ITriggersReceiver _receiver;

    private void OnTriggerEnter(Collider other)
    {
        if (_receiver == null)
        {
            _receiver = GetComponentInParent<ITriggersReceiver>();
        }
        
        _receiver?.OnTriggerEnter(other);
    }
}
