/*
 * Damages the player when one of the player's colliders enters this trigger, at most once per
 * hitCooldown seconds, and optionally knocks the player back with an impulse.
 */
using Extensions;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class PPRHD_DamageOnCollision : MonoBehaviour
{
    public float damageAmount = 5;
    public float addForce;
    public bool instaDeath;

    [Tooltip("сколько секунд после удара игнорировать повторные входы в триггер")]
    public float hitCooldown = 0.5f;

    private float _lastHitTime = float.NegativeInfinity;
    
    private void OnTriggerEnter(Collider other)
    {
        var isHitObstacle =
            Physics.Linecast(other.transform.position, other.ClosestPoint(other.transform.position),
                LayerMask.GetMask("Default", "PPRHD_Dynamic"));
        // Any collider on the Default or PPRHD_Dynamic layer along the linecast cancels the hit.
        if (isHitObstacle) return;

        if (other.TryGetComponentInParent(out PPRHD_Player_Health ctx))
        {
            // The cooldown is checked only after a player health component is found, and the start
            // value of negative infinity lets the first hit through.
            if(Time.time - _lastHitTime < hitCooldown)
                return;

            _lastHitTime = Time.time;
            
            if (instaDeath == false)
            {
                ctx.Damage(new PPRHD_Damage(damageAmount));
            }
            else
            {
                // Insta-death adds 99999 to the configured damage.
                ctx.Damage(new PPRHD_Damage(damageAmount + 99999));
            }
            
            
            if (addForce > 0)
            {
                // The push direction comes from a point 15 units below this object and is scaled
                // by addForce as an impulse.
                var objForce =
                    Singleton<PPRHD_player_locomotion_rb>.Instance.OppositeForceDirection(transform.position +
                        (Vector3.down * 15));
                Singleton<PPRHD_player_locomotion_rb>.Instance.AddForceToPlayerNoControl(objForce * addForce,
                    ForceMode.Impulse, 0.25f);
            }
        }
    }

    public void TurnOnInstaDeath()
    {
        instaDeath = true;
    }
}
