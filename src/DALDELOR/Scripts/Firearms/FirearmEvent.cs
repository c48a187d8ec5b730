/*
 * Base for event assets. A subclass hooks SubscribeToEvent into a firearm signal and forwards it
 * through CallEvent to OnEvent, where the paired actions listen. SetUpEventHandler must run first
 * so that firearm is set.
 */
using Sigtrap.Relays;
using UnityEngine;

namespace DALDELOR.Scripts.Firearms
{
    public abstract class FirearmEvent : ScriptableObject
    {
        public Relay OnEvent = new ();
        protected FirearmEventHandler eventHandler;
        protected FirearmBase firearm;
        
        public abstract void SubscribeToEvent();
        public abstract void UnsubscribeFromEvent();

        public void SetUpEventHandler(FirearmEventHandler eventHandlerToSet)
        {
            eventHandler = eventHandlerToSet;
            firearm = eventHandler.GetFirearm();
        }

        public void CallEvent()
        {
            OnEvent?.Dispatch();
        }
    }
}
