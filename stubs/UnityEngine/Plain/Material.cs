// Stand-in for UnityEngine.Material, MaterialPropertyBlock, Shader and ComputeShader (Unity engine): they keep the values they are given, by property id; nothing is drawn or dispatched.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> Found = new Dictionary<string, Shader>();

        // A stable id per property name, for the life of the process.
        public static int PropertyToID(string name)
        {
            name ??= string.Empty;
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out var id))
                {
                    // Ids are numbered 1, 2, 3 in the order names are first asked for, so they
                    // depend on call order. Unity assigns its own values, which can differ between
                    // runs, so no id should be saved.
                    id = Ids.Count + 1;
                    Ids[name] = id;
                }
                return id;
            }
        }

        // There are no shader files here: every name gives one Shader object with that name.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // Any non-empty name yields a shader, made on first request and reused after. Unity's
            // Shader.Find gives null for a name it cannot find, so a null check in calling code
            // never fires here.
            if (!Found.TryGetValue(name, out var shader) || shader == null)
            {
                shader = new Shader { name = name };
                Found[name] = shader;
            }
            return shader;
        }
    }

    // Values by property id, shared by Material and MaterialPropertyBlock.
    internal sealed class PropertyValues
    {
        public readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        public readonly Dictionary<int, int> Ints = new Dictionary<int, int>();
        public readonly Dictionary<int, Vector4> Vectors = new Dictionary<int, Vector4>();
        public readonly Dictionary<int, Color> Colors = new Dictionary<int, Color>();
        public readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();

        public bool Has(int id) => Floats.ContainsKey(id) || Ints.ContainsKey(id) || Vectors.ContainsKey(id) ||
                                   Colors.ContainsKey(id) || Textures.ContainsKey(id);

        public void Clear()
        {
            Floats.Clear();
            Ints.Clear();
            Vectors.Clear();
            Colors.Clear();
            Textures.Clear();
        }

        public void CopyFrom(PropertyValues other)
        {
            Clear();
            foreach (var pair in other.Floats) Floats[pair.Key] = pair.Value;
            foreach (var pair in other.Ints) Ints[pair.Key] = pair.Value;
            foreach (var pair in other.Vectors) Vectors[pair.Key] = pair.Value;
            foreach (var pair in other.Colors) Colors[pair.Key] = pair.Value;
            foreach (var pair in other.Textures) Textures[pair.Key] = pair.Value;
        }

        public float GetFloat(int id) =>
            Floats.TryGetValue(id, out var value) ? value : Ints.TryGetValue(id, out var i) ? i : 0f;

        public Color GetColor(int id)
        {
            if (Colors.TryGetValue(id, out var color))
                return color;
            return Vectors.TryGetValue(id, out var v) ? new Color(v.x, v.y, v.z, v.w) : default;
        }

        public Vector4 GetVector(int id)
        {
            if (Vectors.TryGetValue(id, out var vector))
                return vector;
            return Colors.TryGetValue(id, out var c) ? new Vector4(c.r, c.g, c.b, c.a) : default;
        }

        public Texture GetTexture(int id) => Textures.TryGetValue(id, out var texture) ? texture : null;
    }

    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        internal readonly PropertyValues Values = new PropertyValues();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = string.Empty;
        }

        public Material(Material source)
        {
            if (source == null)
                return;
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            Values.CopyFrom(source.Values);
            _keywords.UnionWith(source._keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public Color color
        {
            get => GetColor(ColorId);
            set => SetColor(ColorId, value);
        }

        public Texture mainTexture
        {
            get => GetTexture(MainTexId);
            set => SetTexture(MainTexId, value);
        }

        // Whether a value was given for the property (no shader source here to say more).
        public bool HasProperty(string name) => Values.Has(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => Values.Has(nameID);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Values.Floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Values.GetFloat(nameID);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Values.Colors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Values.GetColor(nameID);
        public Vector4 GetVector(int nameID) => Values.GetVector(nameID);
        public void SetTexture(int nameID, Texture value) => Values.Textures[nameID] = value;
        public Texture GetTexture(int nameID) => Values.GetTexture(nameID);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyValues Values = new PropertyValues();

        public void Clear() => Values.Clear();

        public void SetFloat(int nameID, float value) => Values.Floats[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Values.Colors[nameID] = value;
        public void SetVector(int nameID, Vector4 value) => Values.Vectors[nameID] = value;
    }

    public sealed class ComputeShader : Object
    {
        private readonly List<string> _kernels = new List<string>();
        internal readonly PropertyValues Values = new PropertyValues();

        // Kernels are numbered in the order they are asked for (no shader source here).
        public int FindKernel(string name)
        {
            var index = _kernels.IndexOf(name);
            if (index >= 0)
                return index;
            _kernels.Add(name);
            return _kernels.Count - 1;
        }

        public void SetFloat(int nameID, float value) => Values.Floats[nameID] = value;
        public void SetInt(int nameID, int value) => Values.Ints[nameID] = value;
        public void SetVector(int nameID, Vector4 value) => Values.Vectors[nameID] = value;
        /// <summary>
        /// kernelIndex is ignored, so a texture set for one kernel is seen under that id by every
        /// kernel. Unity binds it to the given kernel only.
        /// </summary>
        public void SetTexture(int kernelIndex, int nameID, Texture texture) => Values.Textures[nameID] = texture;

        // No GPU here: nothing runs.
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
        }
    }
}
