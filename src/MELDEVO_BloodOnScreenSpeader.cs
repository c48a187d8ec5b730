/*
 * Adds blood to the player's screen when this particle system hits an object on the MELDEVO_Player
 * layer. DrawBloodOnScreen(1) is called once per collision event, so n particles hitting in one
 * callback make n calls. Start must run first to fetch the system and the list.
 */
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class MELDEVO_BloodOnScreenSpeader : MonoBehaviour
{
    [HideInInspector]public ParticleSystem part;
    [HideInInspector]public List<ParticleCollisionEvent> collisionEvents;

    void Start()
    {
        part = GetComponent<ParticleSystem>();
        collisionEvents = new List<ParticleCollisionEvent>();
    }

    void OnParticleCollision(GameObject other)
    {
        if (other.layer!=LayerMask.NameToLayer("MELDEVO_Player"))
        {
            return;
        }
        int count =part.GetCollisionEvents(other, collisionEvents);

            for (int i = 0; i < count; i++)
            {
                Singleton<PPRHD_player_feedback>.Instance.DrawBloodOnScreen(1);
            }
        
      
    }
}
