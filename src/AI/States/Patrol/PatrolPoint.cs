/*
 * Marks a patrol point object. When the point is selected in the editor, it finds the
 * PPRHD_AI_Spawner among its parents and invokes that spawner's non-public OnDrawGizmosSelected
 * through reflection, so the whole route is drawn.
 */
using System.Reflection;
using UnityEngine;

namespace AI.States.Patrol
{
    [ExecuteInEditMode]
    public class PatrolPoint : MonoBehaviour
    {
        private PPRHD_AI_Spawner _spawner;
        private PPRHD_AI_Spawner Spawner => _spawner ??= GetComponentInParent<PPRHD_AI_Spawner>();

        private MethodInfo _gizmosCallback;
        private void OnDrawGizmosSelected()
        {
            _gizmosCallback ??= typeof(PPRHD_AI_Spawner).GetMethod("OnDrawGizmosSelected", BindingFlags.Instance | BindingFlags.NonPublic);
            if (Spawner != null && _gizmosCallback != null)
            {
                _gizmosCallback.Invoke(Spawner, null);
            }
        }
    }
}
