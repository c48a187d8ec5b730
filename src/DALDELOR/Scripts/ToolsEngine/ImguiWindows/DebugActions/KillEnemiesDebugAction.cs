/*
 * Debug action that applies 9999 damage to each enemy health found within killRadius of the main
 * camera, on the enemies layers. It runs when executed, or when Shift+K is detected during the
 * per-frame UpdateBehaviour poll.
 */
using UnityEngine;

namespace DALDELOR.Scripts.ToolsEngine.ImguiWindows.DebugActions
{
    [CreateAssetMenu(fileName = "Kill Enemies", menuName = "DebugActions/KillEnemies")]
    public class KillEnemiesDebugAction : DebugAction
    {
        [SerializeField] private float killRadius = 25f;
        [SerializeField] private LayerMask enemiesLayerMask;

        private bool wasPressed;

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            KillEnemiesInRadius();
        }

        public override void UpdateBehaviour()
        {
            base.UpdateBehaviour();
            CheckForInput();
        }

        private void CheckForInput()
        {
            // While both keys stay held, frames alternate. One frame kills and sets wasPressed,
            // and the next only clears it, so the kill repeats every second frame.
            if (!wasPressed && Input.GetKey(KeyCode.K) && Input.GetKey(KeyCode.LeftShift))
            {
                KillEnemiesInRadius();
                wasPressed = true;
            }
            else if (wasPressed)
            {
                wasPressed = false;
            }
        }

        private void KillEnemiesInRadius()
        {
            Collider[] hitColliders =
                Physics.OverlapSphere(Camera.main.transform.position, killRadius, enemiesLayerMask);
            foreach (Collider collider in hitColliders)
            {
            
                // Colliders are resolved to the health component on them or a parent. Colliders
                // without one are skipped.
                var entity = collider.gameObject.GetComponentInParent<PPRHD_AI_Health>();
                if(entity==null)continue;
                PPRHD_Damage damage = new PPRHD_Damage(9999, Vector3.zero, Vector3.zero, 0, null, null);
                entity.Damage(damage);
            }
        }
    }
}
