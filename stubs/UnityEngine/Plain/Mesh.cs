// Stand-in for UnityEngine.Mesh, MeshFilter and Sprite (Unity engine): meshes keep their arrays and compute bounds and normals for real; nothing is uploaded or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = Array.Empty<Vector3>();
        private int[] _triangles = Array.Empty<int>();

        public Mesh()
        {
            name = string.Empty;
        }

        /// <summary>
        /// Always true here. In Unity a mesh imported with Read/Write disabled reports false, and
        /// its arrays cannot be read from script.
        /// </summary>
        public bool isReadable => true;
        /// <summary>
        /// Fixed at 1 with no setter, while Unity lets subMeshCount be set. Only submesh 0 ever has
        /// an index count here.
        /// </summary>
        public int subMeshCount => 1;
        public Bounds bounds { get; set; }
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                _vertices = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>();
                RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set
            {
                var list = value ?? Array.Empty<int>();
                foreach (var index in list)
                {
                    if (index < 0 || index >= _vertices.Length)
                    {
                        // As Unity: an error is logged and the triangles stay as they were.
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                }
                _triangles = (int[])list.Clone();
            }
        }

        public void Clear()
        {
            _vertices = Array.Empty<Vector3>();
            _triangles = Array.Empty<int>();
            normals = Array.Empty<Vector3>();
            uv = Array.Empty<Vector2>();
            bounds = default;
        }

        public void GetVertices(List<Vector3> vertices)
        {
            vertices.Clear();
            vertices.AddRange(_vertices);
        }

        public uint GetIndexCount(int submesh) => submesh == 0 ? (uint)_triangles.Length : 0u;

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var min = _vertices[0];
            var max = _vertices[0];
            foreach (var v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var result = new Vector3[_vertices.Length];
            for (var i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                var normal = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                result[a] += normal;
                result[b] += normal;
                result[c] += normal;
            }
            for (var i = 0; i < result.Length; i++)
                result[i] = result[i].normalized;
            normals = result;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh _mesh;

        public Mesh sharedMesh { get; set; }

        // Unity gives each filter its own copy of the shared mesh on first use of .mesh.
        public Mesh mesh
        {
            get
            {
                if (_mesh == null)
                {
                    _mesh = new Mesh();
                    if (sharedMesh != null)
                    {
                        _mesh.name = sharedMesh.name + " Instance";
                        _mesh.vertices = sharedMesh.vertices;
                        _mesh.triangles = sharedMesh.triangles;
                        _mesh.normals = sharedMesh.normals;
                        _mesh.uv = sharedMesh.uv;
                    }
                    sharedMesh = _mesh;
                }
                return _mesh;
            }
            set
            {
                _mesh = value;
                sharedMesh = value;
            }
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit,
                    (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        // pivot is given relative to the rect (0..1) and kept in pixels, as Unity does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null)
                return null;
            return new Sprite
            {
                name = string.Empty,
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit
            };
        }
    }
}
