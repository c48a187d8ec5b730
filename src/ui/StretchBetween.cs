/*
 * Drives this RectTransform's horizontal layout so that it spans from the left edge of _from to
 * the right edge of _to, widened by _padding on each side. Both edges are converted into the
 * parent's space. Anchors, pivot, position and width on the x axis are then set from them and
 * locked through the tracker. The vertical axis is left untouched. A rebuild is requested when the
 * component is enabled, and the tracker is cleared when it is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(RectTransform)), ExecuteAlways]
    public class StretchBetween : UIBehaviour, ILayoutSelfController
    {
        [SerializeField] private RectTransform _from;
        [SerializeField] private RectTransform _to;
        [SerializeField] private float _padding;

        private RectTransform _rectTransform;
        private DrivenRectTransformTracker _tracker;

        private RectTransform RectTransform
        {
            get
            {
                if (!_rectTransform)
                {
                    // Caches the cast on first use; later calls reuse it.
                    return _rectTransform = (RectTransform)transform;
                }
                
                return _rectTransform;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            _tracker.Clear();
            base.OnDisable();
        }

        public void SetLayoutHorizontal()
        {
            // Does nothing without a RectTransform parent or either target.
            if (RectTransform.parent is not RectTransform parent || !_from || !_to || !parent)
            {
                return;
            }

            float fromX = EdgeInParent(parent, _from, _from.rect.xMin) - _padding;
            float toX = EdgeInParent(parent, _to, _to.rect.xMax) + _padding;

            _tracker.Clear();
            // Marks these x properties as driven, so they are owned by this component rather than
            // edited by hand.
            _tracker.Add
                    (
                     this,
                     RectTransform,
                     DrivenTransformProperties.AnchorMinX |
                     DrivenTransformProperties.AnchorMaxX |
                     DrivenTransformProperties.PivotX |
                     DrivenTransformProperties.AnchoredPositionX |
                     DrivenTransformProperties.SizeDeltaX
                    );

            RectTransform.anchorMin = new Vector2(0f, RectTransform.anchorMin.y);
            RectTransform.anchorMax = new Vector2(0f, RectTransform.anchorMax.y);
            RectTransform.pivot = new Vector2(0f, RectTransform.pivot.y);
            // With anchor and pivot at the parent's left edge, the position is measured from
            // parent.rect.xMin. For example, a parent xMin of −200 and a fromX of −110 give 90.
            RectTransform.anchoredPosition = new Vector2(fromX - parent.rect.xMin, RectTransform.anchoredPosition.y);
            // A _to that lies left of _from yields zero width instead of a negative one.
            RectTransform.sizeDelta = new Vector2(Mathf.Max(0f, toX - fromX), RectTransform.sizeDelta.y);
        }

        public void SetLayoutVertical() { }

        private static float EdgeInParent(RectTransform parent, RectTransform target, float localX)
        {
            // Maps a local x of the target, at y 0, through world space into the parent's local
            // space.
            return parent.InverseTransformPoint(target.TransformPoint(new Vector3(localX, 0f))).x;
        }

        private void SetDirty()
        {
            if (IsActive())
            {
                LayoutRebuilder.MarkLayoutForRebuild(RectTransform);
            }
        }
    }
}
