/*
 * Each LateUpdate, sets the text's width to its preferred width, capped at the bounds' width minus
 * the margin on both sides. It runs in the editor too. Example: bounds 1000 wide, margin 80,
 * preferred width 1200 gives a width of 840.
 */
using TMPro;
using UnityEngine;

namespace UI
{
    [ExecuteAlways, RequireComponent(typeof(TextMeshProUGUI))]
    public class ClampedTextWidth : MonoBehaviour
    {
        [SerializeField] private RectTransform _bounds;
        [SerializeField] private float _margin = 80f;

        private TextMeshProUGUI _text;
        private RectTransform _rectTransform;

        private void OnEnable()
        {
            _text = GetComponent<TextMeshProUGUI>();
            _rectTransform = (RectTransform)transform;
        }

        private void LateUpdate()
        {
            if (!_bounds)
            {
                return;
            }

            var width = Mathf.Min(_text.preferredWidth, _bounds.rect.width - _margin * 2f);

            // Resizing only on a real change avoids forcing a layout rebuild every frame.
            if (!Mathf.Approximately(_rectTransform.rect.width, width))
            {
                _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            }
        }
    }
}
