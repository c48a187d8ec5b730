// Stand-in for UnityEngine.UI.ScrollRect and Scrollbar (uGUI): keep the rects and positions given; nothing scrolls by itself.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private RectTransform m_Viewport;

        private float _verticalNormalizedPosition = 1f;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        /// <summary>
        /// This is only a stored, clamped number; uGUI's ScrollRect reads it from the content
        /// position and moves the content when it is set.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get => _verticalNormalizedPosition;
            set => _verticalNormalizedPosition = Mathf.Clamp01(value);
        }
    }

    public class Scrollbar : Selectable
    {
    }
}
