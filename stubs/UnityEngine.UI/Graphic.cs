// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (uGUI): keep colour and material; no mesh is built or drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private bool m_RaycastTarget = true;

        [SerializeField]
        protected Material m_Material;

        protected static Texture2D s_WhiteTexture => Texture2D.whiteTexture;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value)
                {
                    return;
                }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public virtual Material material
        {
            // With no material set this gives null, where uGUI's Graphic falls back to its default
            // UI material.
            get => m_Material;
            set => m_Material = value;
        }

        public virtual Texture mainTexture => s_WhiteTexture;

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var found = GetComponent<CanvasRenderer>();
                return found != null ? found : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        /// <summary>
        /// Does nothing here; uGUI's Graphic queues a mesh rebuild and raises its dirty-vertices
        /// callbacks.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
