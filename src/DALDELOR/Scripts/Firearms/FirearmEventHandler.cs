/*
 * Pairs each configured event asset with its action asset for one firearm. The first OnEnable sets
 * both up and adds each action as a listener on its event's OnEvent. Every OnEnable then
 * subscribes the events to the firearm, and OnDisable unsubscribes them, so disabling the object
 * silences the actions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DALDELOR.Scripts.Firearms
{
    public class FirearmEventHandler : MonoBehaviour
    {
        [SerializeField] private FirearmBase firearm;
        [SerializeField] private List<FirearmEventAction> eventActions = new ();
        private bool isInited;

        public FirearmBase GetFirearm()
        {
            return firearm;
        }

        private void SetUpEventActions()
        {
            foreach (FirearmEventAction eventAction in eventActions)
            {
                eventAction.Event.SetUpEventHandler(this);
                eventAction.Action.SetUpEventHandler(this);
                
                eventAction.Event.OnEvent.AddListener(eventAction.Action.DoAction, false);
            }
        }

        private void OnEnable()
        {
            // The flag makes the listener wiring happen once, so re-enabling does not add each
            // action again.
            if (isInited == false)
            {
                isInited = true;
                SetUpEventActions();
            }
            
            foreach (FirearmEventAction eventAction in eventActions)
            {
                eventAction.Event.SubscribeToEvent();
            }
        }
        
        private void OnDisable()
        {
            foreach (FirearmEventAction eventAction in eventActions)
            {
                eventAction.Event.UnsubscribeFromEvent();
            }
        }
    }
}
