/*
 * Event asset that forwards the firearm's OnFire to its own OnEvent while subscribed, so the
 * paired actions run after each successful shot.
 */
using UnityEngine;

namespace DALDELOR.Scripts.Firearms
{
    [CreateAssetMenu(fileName = "FirearmEventOnFire", menuName = "Firearm/EventActions/Events/OnFire")]
    public class FirearmEventOnFire : FirearmEvent
    {
        public override void SubscribeToEvent()
        {
            firearm.OnFire.AddListener(CallEvent, false);
        }

        public override void UnsubscribeFromEvent()
        {
            firearm.OnFire.RemoveListener(CallEvent);
        }
    }
}
