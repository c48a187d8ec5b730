// Stand-in for UnityEngine.RectTransform (Unity engine): anchors, pivot and size kept as given; rect and the anchored position are computed from them and the parent's rect. No layout pass.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => SetKeepingAnchoredPosition(() => m_AnchorMin = value);
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => SetKeepingAnchoredPosition(() => m_AnchorMax = value);
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => SetKeepingAnchoredPosition(() => m_Pivot = value);
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => SetKeepingAnchoredPosition(() => m_SizeDelta = value);
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 reference = AnchorReference();
                return new Vector2(m_LocalPosition.x - reference.x, m_LocalPosition.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference();
                localPosition = new Vector3(value.x + reference.x, value.y + reference.y, m_LocalPosition.z);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Size();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentSize();
            Vector2 s = m_SizeDelta;
            if (axis == Axis.Horizontal)
            {
                s = new Vector2(size - parentSize.x * (m_AnchorMax.x - m_AnchorMin.x), s.y);
            }
            else
            {
                s = new Vector2(s.x, size - parentSize.y * (m_AnchorMax.y - m_AnchorMin.y));
            }

            sizeDelta = s;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }

            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }

            GetLocalCorners(fourCornersArray);
            Matrix4x4 m = localToWorldMatrix;
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
            }
        }

        private Vector2 Size()
        {
            Vector2 parentSize = ParentSize();
            return new Vector2(m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * parentSize.x,
                m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * parentSize.y);
        }

        private Vector2 ParentSize()
        {
            if (m_Parent is RectTransform p)
            {
                Rect r = p.rect;
                return new Vector2(r.width, r.height);
            }

            return new Vector2(0f, 0f);
        }

        // The point in the parent's space from which anchoredPosition is measured.
        private Vector2 AnchorReference()
        {
            if (!(m_Parent is RectTransform p))
            {
                return new Vector2(0f, 0f);
            }

            Rect r = p.rect;
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(r.xMin + ax * r.width, r.yMin + ay * r.height);
        }

        private void SetKeepingAnchoredPosition(Action change)
        {
            Vector2 a = anchoredPosition;
            change();
            anchoredPosition = a;
            hasChanged = true;
        }

        internal void CopyRectFrom(RectTransform other)
        {
            m_AnchorMin = other.m_AnchorMin;
            m_AnchorMax = other.m_AnchorMax;
            m_SizeDelta = other.m_SizeDelta;
            m_Pivot = other.m_Pivot;
        }
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        /// <summary>
        /// Only the anchor, size, pivot and two anchored-position flags exist in this stub; Unity's
        /// enum also has All, AnchoredPositionZ, Rotation and the scale flags, which fill the gaps
        /// in these values.
        /// </summary>
        None = 0,
        AnchoredPositionX = 2,
        AnchoredPositionY = 4,
        AnchorMinX = 128,
        AnchorMinY = 256,
        AnchorMaxX = 512,
        AnchorMaxY = 1024,
        SizeDeltaX = 4096,
        SizeDeltaY = 8192,
        PivotX = 16384,
        PivotY = 32768
    }

    // Stand-in for UnityEngine.DrivenRectTransformTracker (Unity engine): an editor lock on RectTransform values; nothing to do at run time.
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
        }

        public void Clear()
        {
        }
    }
}
