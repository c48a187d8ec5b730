// Stand-in for UnityEngine.Resources (Unity engine): objects the start registers by path, else data files "<Root>/<path>.json" read into new instances.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<(string, Type), Object> _loaded = new Dictionary<(string, Type), Object>();
        private static string _root;

        // Stand-in: the folder that plays the part of the game's Resources folders.
        public static string Root
        {
            get => _root ?? Path.Combine(AppContext.BaseDirectory, "Resources");
            set
            {
                _root = value;
                _loaded.Clear();
            }
        }

        // Stand-in: makes an object the start builds (a prefab, a config) loadable under a Resources path.
        public static void Register(string path, Object asset)
        {
            _registered[Normalize(path)] = asset;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>();
            var seen = new HashSet<Object>();
            void Add(Object candidate)
            {
                if (candidate is T match && candidate != null && seen.Add(candidate))
                {
                    found.Add(match);
                }
            }
            foreach (Object asset in _registered.Values)
            {
                Add(asset);
            }
            foreach (Object asset in _loaded.Values)
            {
                Add(asset);
            }
            // Unity also returns every other loaded asset and hidden object; here only registered
            // objects, objects read by Load and scene objects count, each once.
            foreach (T live in Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                Add(live);
            }
            return found.ToArray();
        }

        internal static Object FindByInstanceId(int instanceId)
        {
            foreach (Object candidate in FindObjectsOfTypeAll<Object>())
            {
                if (candidate.GetInstanceID() == instanceId)
                {
                    return candidate;
                }
            }
            return null;
        }

        private static Object Load(string path, Type type)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            string key = Normalize(path);
            if (_registered.TryGetValue(key, out Object asset) && asset != null)
            {
                Object match = Match(asset, type);
                if (match != null)
                {
                    return match;
                }
            }
            if (_loaded.TryGetValue((key, type), out Object cached) && cached != null)
            {
                return cached;
            }
            Object loaded = ReadFile(key, type);
            if (loaded != null)
            {
                _loaded[(key, type)] = loaded;
            }
            return loaded;
        }

        // A registered prefab also answers for a component on its root, as Unity's Load<Component> does.
        private static Object Match(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset))
            {
                return asset;
            }
            if (asset is GameObject prefab && typeof(Component).IsAssignableFrom(type))
            {
                return prefab.GetComponent(type);
            }
            return null;
        }

        private static Object ReadFile(string key, Type type)
        {
            string basePath = Path.Combine(Root, key.Replace('/', Path.DirectorySeparatorChar));
            // Only .txt, .json or .bytes files answer a request for a TextAsset or a plain Object;
            // Unity's Load<Object> would also return other asset kinds found at that path.
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                foreach (string extension in new[] { ".txt", ".json", ".bytes" })
                {
                    string file = basePath + extension;
                    if (File.Exists(file))
                    {
                        byte[] bytes = File.ReadAllBytes(file);
                        return new TextAsset(bytes) { name = Path.GetFileName(key) };
                    }
                }
                return null;
            }
            if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                return null;
            }
            string jsonFile = basePath + ".json";
            if (!File.Exists(jsonFile))
            {
                return null;
            }
            // As when Unity loads an asset: the fields are filled first, then Awake and OnEnable run.
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = Path.GetFileName(key);
            try
            {
                string json = File.ReadAllText(jsonFile);
                JsonUtility.FromJsonOverwrite(json, instance);
                (instance as Sirenix.OdinInspector.SerializedScriptableObject)?.ReadOdinFields(json);
            }
            catch (ArgumentException e)
            {
                Debug.LogError("Resources: " + jsonFile + " is not valid JSON: " + e.Message);
            }
            Engine.InitScriptableObject(instance);
            return instance;
        }

        private static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }
    }
}
