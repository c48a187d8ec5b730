/*
 * Defines reusable actions stored as assets, which a FirearmEventHandler runs when an event fires.
 * SetUpEventHandler must run before DoAction, because it caches the handler and that handler's
 * firearm for subclasses to use. The animation variant plays a named state on an Animator. The
 * sound variant plays a one-shot through GameSounds, attached to the firearm's GameObject.
 */
using UnityEngine;

namespace DALDELOR.Scripts.Firearms
{
    public abstract class FirearmAction : ScriptableObject
    {
        protected FirearmEventHandler eventHandler;
        protected FirearmBase firearm;

        public abstract void DoAction();

        public virtual void SetUpEventHandler(FirearmEventHandler eventHandlerToSet)
        {
            // Because an action is a shared asset, these fields hold whichever handler set it up
            // last.
            eventHandler = eventHandlerToSet;
            firearm = eventHandler.GetFirearm();
        }
    }

    [CreateAssetMenu(fileName = "FirearmActionPlayAnimation", menuName = "Firearm/EventActions/Actions/PlayAnimation")]
    public class FirearmActionPlayAnimation : FirearmAction
    {
        [SerializeField] private string animationToPlay;
        private Animator animator;

        public override void DoAction()
        {
            animator.Play(animationToPlay);
        }

        public override void SetUpEventHandler(FirearmEventHandler eventHandlerToSet)
        {
            base.SetUpEventHandler(eventHandlerToSet);
            
            // The Animator is looked up on the handler's GameObject, not on the firearm's.
            animator = eventHandler.GetComponent<Animator>();
        }
    }
    
    [CreateAssetMenu(fileName = "FirearmActionPlaySound", menuName = "Firearm/EventActions/Actions/PlaySound")]
    public class FirearmActionPlaySound : FirearmAction
    {
        [FMODUnity.EventRef] [SerializeField] private string soundToPlay = "";

        public override void DoAction()
        {
            GameSounds.Instance.PlayOneShotAttached(soundToPlay, firearm.gameObject);
        }
    }
}
