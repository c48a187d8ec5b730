/*
 * Filters this object's collisions by the layer of the other collider and forwards only the
 * remaining ones through OnCollisionEnterEvent. Corpse, interaction checker, leg collider, debris,
 * domain, pickup, player constraint and player melee layers are always dropped. Default geometry
 * and the player layer are dropped while their flags are set.
 */
using UnityEngine;
using Sigtrap.Relays;

public class PPRHD_CollisionChecker : MonoBehaviour
{
    public bool IgnoreDefaulGeo = true;
    public bool IgnorePlayer = true;

    public Relay<Collision> OnCollisionEnterEvent = new Relay<Collision>();

    void OnCollisionEnter(Collision collision)
    {
        // NameToLayer returns -1 for a name missing from the project's layers; that never equals a
        // real layer, so the check is skipped.
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("PPRHD_Corpses"))
        {
            return;
        }
        
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Default") && IgnoreDefaulGeo)
        {
            return;
        }
        
        // PPRHD_PlayerMeleeCol is rejected again further down whatever IgnorePlayer holds, so
        // clearing the flag lets only PPRHD_Player collisions through.
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("PPRHD_Player") || 
            collision.collider.gameObject.layer == LayerMask.NameToLayer("PPRHD_PlayerMeleeCol") 
           )
        {
            if (IgnorePlayer)
            {
                return;
            }
        }
        
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("PPRHD_InteractionChecker"))
        {
            return;
        }
        
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("leg_collider"))
        {
            return;
        }
        
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("PPRHD_Debris"))
        {
            return;
        }
        
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("PPRHD_Domains"))
        {
            return;
        }
        
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("PPRHD_Pickups"))
        {
            return;
        }
        
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("PPRHD_PlayerConstrain"))
        {
            return;
        }
        
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("PPRHD_PlayerMeleeCol"))
        {
            return;
        }
        // Listeners receive the raw Collision for every contact that passed all the filters above.
        OnCollisionEnterEvent?.Dispatch(collision);
    }
}
