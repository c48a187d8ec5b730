// Stand-in for the uGUI layout system (ILayoutElement, ILayoutController, LayoutGroup, LayoutElement, LayoutRebuilder):
// a rebuild runs the layout inputs bottom-up and the layout passes top-down, horizontal then vertical, at once.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Only preferred sizes are declared here; uGUI's ILayoutElement also has minimum and flexible
    /// sizes and layoutPriority, so the layout below sizes children by preferred size alone.
    /// </summary>
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float preferredWidth { get; }
        float preferredHeight { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutSelfController : ILayoutController
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField]
        private bool m_IgnoreLayout;

        [SerializeField]
        private float m_PreferredWidth = -1f;

        [SerializeField]
        private float m_PreferredHeight = -1f;

        public virtual bool ignoreLayout
        {
            get => m_IgnoreLayout;
            set => m_IgnoreLayout = value;
        }

        public virtual float preferredWidth
        {
            get => m_PreferredWidth;
            set => m_PreferredWidth = value;
        }

        public virtual float preferredHeight
        {
            get => m_PreferredHeight;
            set => m_PreferredHeight = value;
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutController
    {
        [SerializeField]
        protected RectOffset m_Padding = new RectOffset();

        [SerializeField]
        protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        private Vector2 m_TotalPreferredSize;

        public RectOffset padding
        {
            get => m_Padding;
            set => m_Padding = value;
        }

        public TextAnchor childAlignment
        {
            get => m_ChildAlignment;
            set => m_ChildAlignment = value;
        }

        protected RectTransform rectTransform => transform as RectTransform;

        protected List<RectTransform> rectChildren => m_RectChildren;

        public virtual float preferredWidth => m_TotalPreferredSize.x;

        public virtual float preferredHeight => m_TotalPreferredSize.y;

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            for (var i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                if (!(child is RectTransform rect) || !child.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var ignored = false;
                foreach (var element in child.GetComponents<LayoutElement>())
                {
                    if (element.isActiveAndEnabled && element.ignoreLayout)
                    {
                        ignored = true;
                    }
                }
                if (!ignored)
                {
                    m_RectChildren.Add(rect);
                }
            }
        }

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            if (axis == 0)
            {
                m_TotalPreferredSize.x = totalPreferred;
            }
            else
            {
                m_TotalPreferredSize.y = totalPreferred;
            }
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null)
            {
                return;
            }
            var anchorMin = rect.anchorMin;
            var anchorMax = rect.anchorMax;
            var sizeDelta = rect.sizeDelta;
            var anchored = rect.anchoredPosition;
            var pivot = rect.pivot;
            if (axis == 0)
            {
                anchorMin.x = anchorMax.x = 0f;
                sizeDelta.x = size;
                anchored.x = pos + size * pivot.x;
            }
            else
            {
                anchorMin.y = anchorMax.y = 1f;
                sizeDelta.y = size;
                anchored.y = -pos - size * (1f - pivot.y);
            }
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.sizeDelta = sizeDelta;
            rect.anchoredPosition = anchored;
        }

        protected float GetAlignmentOnAxis(int axis)
        {
            var index = (int)m_ChildAlignment;
            return axis == 0 ? (index % 3) * 0.5f : (index / 3) * 0.5f;
        }

        internal static float GetPreferredSize(RectTransform rect, int axis)
        {
            // With no active element giving a non-negative size, the child keeps its current rect
            // size, where uGUI's LayoutUtility gives 0; among several elements the last one wins
            // here, not the largest at the highest layoutPriority.
            var size = axis == 0 ? rect.rect.width : rect.rect.height;
            foreach (var component in rect.GetComponents<Component>())
            {
                if (component is ILayoutElement element && !(component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                    && !(component is LayoutElement layoutElement && layoutElement.ignoreLayout))
                {
                    var preferred = axis == 0 ? element.preferredWidth : element.preferredHeight;
                    if (preferred >= 0f)
                    {
                        size = preferred;
                    }
                }
            }
            return size;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        protected float m_Spacing;

        [SerializeField]
        protected bool m_ChildForceExpandWidth = true;

        [SerializeField]
        protected bool m_ChildForceExpandHeight = true;

        [SerializeField]
        protected bool m_ChildControlWidth = true;

        [SerializeField]
        protected bool m_ChildControlHeight = true;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }

        private float ChildSize(RectTransform child, int axis)
        {
            var controlled = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            if (controlled)
            {
                return GetPreferredSize(child, axis);
            }
            return axis == 0 ? child.rect.width : child.rect.height;
        }

        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            var combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            var alongOtherAxis = isVertical ^ (axis == 1);
            var total = 0f;
            for (var i = 0; i < rectChildren.Count; i++)
            {
                var size = ChildSize(rectChildren[i], axis);
                if (alongOtherAxis)
                {
                    total = Mathf.Max(total, size);
                }
                else
                {
                    total += size + (i > 0 ? m_Spacing : 0f);
                }
            }
            SetLayoutInputForAxis(combinedPadding + total, combinedPadding + total, -1f, axis);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var available = (axis == 0 ? rectTransform.rect.width : rectTransform.rect.height)
                            - (axis == 0 ? padding.horizontal : padding.vertical);
            var start = axis == 0 ? padding.left : padding.top;
            var alignment = GetAlignmentOnAxis(axis);
            var forceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            var controlled = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            var alongOtherAxis = isVertical ^ (axis == 1);
            if (alongOtherAxis)
            {
                foreach (var child in rectChildren)
                {
                    var size = controlled && forceExpand ? available : ChildSize(child, axis);
                    SetChildAlongAxis(child, axis, start + (available - size) * alignment, size);
                }
                return;
            }
            var sizes = new float[rectChildren.Count];
            var used = 0f;
            for (var i = 0; i < sizes.Length; i++)
            {
                sizes[i] = ChildSize(rectChildren[i], axis);
                used += sizes[i] + (i > 0 ? m_Spacing : 0f);
            }
            var free = available - used;
            // Room left over is shared equally only when the size is both controlled and
            // force-expanded, e.g. 300 across, two 100-wide children and no spacing give 150 each;
            // uGUI also widens the cells of uncontrolled force-expanded children, and when room
            // runs short it shrinks children toward their minimum, where here they keep their size
            // and overflow.
            if (controlled && forceExpand && free > 0f && sizes.Length > 0)
            {
                for (var i = 0; i < sizes.Length; i++)
                {
                    sizes[i] += free / sizes.Length;
                }
                free = 0f;
            }
            var pos = start + Mathf.Max(0f, free) * alignment;
            for (var i = 0; i < sizes.Length; i++)
            {
                SetChildAlongAxis(rectChildren[i], axis, pos, sizes[i]);
                pos += sizes[i] + m_Spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }

        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, false);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
            {
                return;
            }
            var elements = new List<ILayoutElement>();
            var controllers = new List<ILayoutController>();
            Collect(layoutRoot, elements, controllers);
            for (var i = elements.Count - 1; i >= 0; i--)
            {
                elements[i].CalculateLayoutInputHorizontal();
            }
            // Controllers run in component and tree order; uGUI runs each object's
            // ILayoutSelfController components ahead of its other controllers.
            foreach (var controller in controllers)
            {
                controller.SetLayoutHorizontal();
            }
            for (var i = elements.Count - 1; i >= 0; i--)
            {
                elements[i].CalculateLayoutInputVertical();
            }
            foreach (var controller in controllers)
            {
                controller.SetLayoutVertical();
            }
        }

        /// <summary>
        /// Does nothing here; uGUI queues the enclosing layout root for a rebuild at the next
        /// canvas update.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }

        /// <summary>
        /// Gathers from every active descendant, whereas uGUI's input pass descends only below
        /// objects with an active layout element or group, and its control pass only below objects
        /// with a controller.
        /// </summary>
        private static void Collect(Transform node, List<ILayoutElement> elements, List<ILayoutController> controllers)
        {
            if (!node.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (var component in node.GetComponents<Component>())
            {
                if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                if (component is ILayoutElement element)
                {
                    elements.Add(element);
                }
                if (component is ILayoutController controller)
                {
                    controllers.Add(controller);
                }
            }
            for (var i = 0; i < node.childCount; i++)
            {
                Collect(node.GetChild(i), elements, controllers);
            }
        }
    }
}
