// Stand-in for the uGUI mesh types (UIVertex, VertexHelper, IMeshModifier, BaseMeshEffect): vertex lists kept in memory; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        /// <summary>
        /// Only uv0 is held here; uGUI's UIVertex also carries uv1, uv2 and uv3.
        /// </summary>
        public Vector4 uv0;
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// This class only holds lists: unlike uGUI's VertexHelper it has no FillMesh, so nothing is
    /// ever written into a Mesh.
    /// </summary>
    public class VertexHelper
    {
        private readonly List<UIVertex> _vertices = new List<UIVertex>();
        private readonly List<int> _indices = new List<int>();

        public int currentVertCount => _vertices.Count;

        public void Clear()
        {
            _vertices.Clear();
            _indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            _vertices.Add(new UIVertex
            {
                position = position,
                color = color,
                uv0 = uv0,
                normal = new Vector3(0f, 0f, -1f),
                tangent = new Vector4(1f, 0f, 0f, -1f)
            });
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }

        /// <summary>
        /// A null stream throws here, while uGUI's VertexHelper just returns.
        /// </summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var index in _indices)
            {
                stream.Add(_vertices[index]);
            }
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null)
            {
                return;
            }
            foreach (var vertex in verts)
            {
                _indices.Add(_vertices.Count);
                _vertices.Add(vertex);
            }
        }
    }

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        private Graphic m_Graphic;

        protected Graphic graphic => m_Graphic != null ? m_Graphic : m_Graphic = GetComponent<Graphic>();

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
        }

        protected override void OnDisable()
        {
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }
}
