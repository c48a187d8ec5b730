/*
 * Destroys its GameObject whenever this component is disabled, except while the application is
 * quitting.
 */
using UnityEngine;

public class PPRHD_DecalDynamicParent : MonoBehaviour
{
    private bool _quitting;

    private void OnApplicationQuit()
    {
        _quitting = true;
    }

    private void OnDisable()
    {
        if (_quitting)
        {
            return;
        }

        Destroy(gameObject);
    }
}
