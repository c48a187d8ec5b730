// Stand-in for UnityEngine.Renderer and its kinds (Unity engine): renderers keep their materials, property blocks and settings; they draw nothing, so none is ever visible.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = Array.Empty<Material>();
        private bool _instanced;
        private readonly Dictionary<int, MaterialPropertyBlock> _blocks = new Dictionary<int, MaterialPropertyBlock>();

        public bool enabled { get; set; } = true;
        public bool isVisible => false;
        public bool forceRenderingOff { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public int rendererPriority { get; set; }

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set
            {
                if (_sharedMaterials.Length == 0)
                    _sharedMaterials = new Material[1];
                _sharedMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_sharedMaterials.Clone();
            set
            {
                _sharedMaterials = value != null ? (Material[])value.Clone() : Array.Empty<Material>();
                _instanced = false;
            }
        }

        // As in Unity, the first use of .material/.materials gives this renderer its own copies.
        public Material material
        {
            get
            {
                InstantiateMaterials();
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                _instanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                InstantiateMaterials();
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                _instanced = true;
            }
        }

        private void InstantiateMaterials()
        {
            if (_instanced)
                return;
            _instanced = true;
            for (var i = 0; i < _sharedMaterials.Length; i++)
            {
                var source = _sharedMaterials[i];
                if (source == null)
                    continue;
                _sharedMaterials[i] = new Material(source) { name = source.name + " (Instance)" };
            }
        }

        public void GetSharedMaterials(List<Material> result)
        {
            result.Clear();
            result.AddRange(_sharedMaterials);
        }

        // Renderer-wide block under -1, per-material blocks under their index.
        public void GetPropertyBlock(MaterialPropertyBlock properties) => GetPropertyBlock(properties, -1);

        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            properties.Values.Clear();
            if (_blocks.TryGetValue(materialIndex, out var block))
                properties.Values.CopyFrom(block.Values);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null)
            {
                _blocks.Remove(materialIndex);
                return;
            }
            if (!_blocks.TryGetValue(materialIndex, out var block))
                _blocks[materialIndex] = block = new MaterialPropertyBlock();
            block.Values.CopyFrom(properties.Values);
        }

        // Local bounds of what it would draw; no mesh means an empty box at the origin.
        public virtual Bounds localBounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : default;
            }
        }

        // The local bounds carried through the transform, as a world axis-aligned box.
        public Bounds bounds
        {
            get
            {
                var local = localBounds;
                var t = transform;
                return t == null ? local : BoundsMath.ToWorld(t, local.center, local.size);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private readonly Dictionary<int, float> _blendShapeWeights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }

        public override Bounds localBounds => sharedMesh != null ? sharedMesh.bounds : default;

        public float GetBlendShapeWeight(int index) =>
            _blendShapeWeights.TryGetValue(index, out var weight) ? weight : 0f;

        public void SetBlendShapeWeight(int index, float value) => _blendShapeWeights[index] = value;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        public override Bounds localBounds => sprite != null ? sprite.bounds : default;
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = Array.Empty<Vector3>();
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();

        /// <summary>
        /// The positions array starts empty and nothing in this stub enlarges it, so every call is
        /// dropped; Unity stores the point at any index below positionCount.
        /// </summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < _positions.Length)
                _positions[index] = position;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;

        // No trail points are kept, so there is nothing to clear.
        public void Clear()
        {
        }
    }

    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Stretch = 1,
        HorizontalBillboard = 2,
        VerticalBillboard = 3,
        Mesh = 4,
        None = 5
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
    }
}
