/*
 * Polls three configured keys every frame and broadcasts each key's state through OnWeaponInput as
 * an action paired with an input type. Each key's checks run in the order release, hold, click,
 * and they are independent, so one frame can raise more than one. On the press frame, Hold fires
 * and then Click. On the release frame, only Release fires. While the key stays down, Hold fires
 * every frame.
 */
using DALDELOR.Scripts.ToolsEngine;
using Sigtrap.Relays;
using UnityEngine;

namespace DALDELOR.Scripts.Firearms
{
    public class WeaponInputs : Singleton<WeaponInputs>
    {
        [SerializeField] private KeyCode primaryButton;
        [SerializeField] private KeyCode secondaryButton;
        [SerializeField] private KeyCode specialButton;
        /// <summary>
        /// Readonly, so the relay instance never changes. Listeners such as WeaponHolder add
        /// themselves to it.
        /// </summary>
        public readonly Relay<WeaponInputAction, WeaponInputType> OnWeaponInput = new();

        private void Update()
        {
            if (Input.GetKeyUp(primaryButton))
            {
                OnWeaponInput?.Dispatch(WeaponInputAction.Primary, WeaponInputType.Release);
            }
            
            if (Input.GetKey(primaryButton))
            {
                OnWeaponInput?.Dispatch(WeaponInputAction.Primary, WeaponInputType.Hold);
            }
            
            if (Input.GetKeyDown(primaryButton))
            {
                OnWeaponInput?.Dispatch(WeaponInputAction.Primary, WeaponInputType.Click);
            }
            
            
            
            if (Input.GetKeyUp(secondaryButton))
            {
                OnWeaponInput?.Dispatch(WeaponInputAction.Secondary, WeaponInputType.Release);
            }
            
            if (Input.GetKey(secondaryButton))
            {
                OnWeaponInput?.Dispatch(WeaponInputAction.Secondary, WeaponInputType.Hold);
            }
            
            if (Input.GetKeyDown(secondaryButton))
            {
                OnWeaponInput?.Dispatch(WeaponInputAction.Secondary, WeaponInputType.Click);
            }
            
            
            if (Input.GetKeyUp(specialButton))
            {
                OnWeaponInput?.Dispatch(WeaponInputAction.Special, WeaponInputType.Release);
            }
            
            if (Input.GetKey(specialButton))
            {
                OnWeaponInput?.Dispatch(WeaponInputAction.Special, WeaponInputType.Hold);
            }
            
            if (Input.GetKeyDown(specialButton))
            {
                OnWeaponInput?.Dispatch(WeaponInputAction.Special, WeaponInputType.Click);
            }
        }

        /// <summary>
        /// Selects which of the current weapon's three methods WeaponHolder calls.
        /// </summary>
        public enum WeaponInputAction
        {
            Primary,
            Secondary,
            Special,
        }

        /// <summary>
        /// Click marks the press frame, Hold each frame the key is down (the press frame included),
        /// and Release the frame the key comes up.
        /// </summary>
        public enum WeaponInputType
        {
            Click,
            Hold,
            Release,
        }
    }
}
