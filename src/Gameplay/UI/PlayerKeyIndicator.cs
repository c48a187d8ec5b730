/*
 * Shows a key icon while the player holds at least one key of the configured type. It pulses the
 * icon while the map is open and the map has a door marker of the matching color. The icon's
 * visibility is set both by the amount subscription and again in every Update. The pulse tween is
 * created once while the conditions hold, and it is killed with the scale reset when they stop.
 */
using DG.Tweening;
using Inventory;
using UniRx;
using UnityEngine;
using Zenject;

namespace Gameplay.UI
{
    public class PlayerKeyIndicator : MonoBehaviour
    {
        [SerializeField] private PPRHD_ResourceType _keyType = PPRHD_ResourceType.key_red;

        [SerializeField] private UnityEngine.UI.Image _icon;

        /// <summary>
        /// Update reads this injected field, while the subscription uses the parameter passed to
        /// Construct.
        /// </summary>
        [Inject] private IPlayerInventory _playerInventory;

        private Tween _pulseTween;

        [Inject]
        private void Construct(IPlayerInventory playerInventory)
        {
            playerInventory.Get(_keyType)
                .AmountRx
                .Subscribe(v => _icon.enabled = v > 0)
                .AddTo(this);
        }

        private void Update()
        {
            // Runs every frame whatever the subscription did, so the icon follows the current
            // amount even without a notification.
            _icon.enabled = _playerInventory.Get(_keyType).Amount > 0;
            UpdatePulsing();
        }

        private void UpdatePulsing()
        {
            if (_icon == null) return;

            bool shouldPulse = _icon.enabled
                               && MapManager.Instance != null
                               && MapManager.Instance.IsMapOpened.Value
                               && MapManager.Instance.HasMarkerOfType(GetMarkerTypeForKey(_keyType));

            var iconRT = _icon.rectTransform;

            if (shouldPulse)
            {
                // IsActive turns false once a tween has been killed or has finished, so a new
                // pulse is made only then.
                if (_pulseTween == null || !_pulseTween.IsActive())
                {
                    _pulseTween = MapManager.CreateKeyCardPulseTween(iconRT);
                }
            }
            else
            {
                if (_pulseTween != null)
                {
                    _pulseTween.Kill();
                    _pulseTween = null;
                    // Resets the scale because the killed pulse may have left the icon resized
                    // partway.
                    iconRT.localScale = Vector3.one;
                }
            }
        }

        /// <summary>
        /// Maps the blue, red and yellow keys to their door marker types; any other resource type
        /// gives None.
        /// </summary>
        private static MapManager.MarkerType GetMarkerTypeForKey(PPRHD_ResourceType keyType)
        {
            switch (keyType)
            {
                case PPRHD_ResourceType.key_blue:
                    return MapManager.MarkerType.BlueKeyCardDoor;
                case PPRHD_ResourceType.key_red:
                    return MapManager.MarkerType.RedKeyCardDoor;
                case PPRHD_ResourceType.key_yellow:
                    return MapManager.MarkerType.YellowKeyCardDoor;
                default:
                    return MapManager.MarkerType.None;
            }
        }

        /// <summary>
        /// Stops the pulse when the object is disabled, so the icon comes back at normal size and
        /// Update starts a fresh pulse if the conditions still hold.
        /// </summary>
        private void OnDisable()
        {
            if (_pulseTween != null)
            {
                _pulseTween.Kill();
                _pulseTween = null;
                if (_icon != null)
                    _icon.rectTransform.localScale = Vector3.one;
            }
        }
    }
}
