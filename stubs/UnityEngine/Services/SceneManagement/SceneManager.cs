// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): scenes are made by builders the start registers, in build order.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal sealed class SceneRecord
        {
            public int Handle;
            public string Name;
            public string Path;
            public int BuildIndex;
            public bool IsLoaded;
        }

        private sealed class Pending
        {
            public AsyncOperation Operation;
            public int BuildIndex;
            public LoadSceneMode Mode;
            public int UnloadHandle;
            public int RequestFrame;
        }

        private static readonly List<(string Name, Action<Scene> Build)> _buildScenes = new List<(string, Action<Scene>)>();
        private static readonly Dictionary<int, SceneRecord> _scenes = new Dictionary<int, SceneRecord>();
        private static readonly List<Pending> _queue = new List<Pending>();
        // The scene that DontDestroyOnLoad moves objects to; it is never unloaded.
        private static readonly SceneRecord DontDestroyOnLoad = new SceneRecord
        {
            Handle = Engine.DontDestroyOnLoadHandle, Name = "DontDestroyOnLoad", Path = "", BuildIndex = -1, IsLoaded = true
        };
        private static int _nextHandle = 1;
        private static int _activeHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings => _buildScenes.Count;

        // Stand-in: adds a scene to the build settings; its build index is the registration order.
        // Registering a known name again replaces its builder and keeps its index.
        public static void RegisterScene(string name, Action<Scene> build)
        {
            int index = _buildScenes.FindIndex(s => s.Name == name);
            if (index >= 0)
            {
                _buildScenes[index] = (name, build);
            }
            else
            {
                _buildScenes.Add((name, build));
            }
        }

        public static Scene GetActiveScene() => new Scene(_activeHandle);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (CheckIndex(sceneBuildIndex, sceneBuildIndex.ToString()))
            {
                Engine.Post(() => Load(sceneBuildIndex, mode));
            }
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return CheckIndex(sceneBuildIndex, sceneBuildIndex.ToString()) ? Enqueue(new Pending { BuildIndex = sceneBuildIndex, Mode = mode }) : null;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int index = IndexOf(sceneName);
            return CheckIndex(index, sceneName) ? Enqueue(new Pending { BuildIndex = index, Mode = mode }) : null;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            foreach (SceneRecord record in _scenes.Values)
            {
                if (record.IsLoaded && Matches(record.Name, record.Path, sceneName))
                {
                    if (_scenes.Count == 1)
                    {
                        Debug.LogError("Unloading the last loaded scene " + record.Path + " (build index: " + record.BuildIndex + "), is not supported. Please use SceneManager.LoadScene() to switch to another scene.");
                        return null;
                    }
                    return Enqueue(new Pending { BuildIndex = -1, UnloadHandle = record.Handle });
                }
            }
            Debug.LogError("Scene to unload is invalid: " + sceneName);
            return null;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null)
            {
                throw new ArgumentException("The GameObject to move is invalid.");
            }
            if (!scene.IsValid() || !scene.isLoaded)
            {
                throw new ArgumentException("The scene to move to is invalid or not loaded.");
            }
            // No root check here; Unity moves only root GameObjects between scenes.
            Engine.SetSceneHandle(go, scene.handle);
        }

        internal static SceneRecord Record(int handle)
        {
            if (handle == DontDestroyOnLoad.Handle)
            {
                return DontDestroyOnLoad;
            }
            return handle != 0 && _scenes.TryGetValue(handle, out SceneRecord record) ? record : null;
        }

        internal static Scene DontDestroyOnLoadScene => new Scene(Engine.DontDestroyOnLoadHandle);

        internal static string PathOf(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < _buildScenes.Count ? "Assets/Scenes/" + _buildScenes[buildIndex].Name + ".unity" : "";
        }

        // Forgets loaded scenes and pending operations (Engine.Reset); the registered builders stay.
        internal static void ResetState()
        {
            _scenes.Clear();
            _queue.Clear();
            _activeHandle = 0;
            Engine.CurrentSceneHandle = 0;
            Engine.OnUpdate -= Pump;
        }

        private static int IndexOf(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName))
            {
                return -1;
            }
            for (int i = 0; i < _buildScenes.Count; i++)
            {
                if (Matches(_buildScenes[i].Name, PathOf(i), sceneName))
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool Matches(string name, string path, string wanted)
        {
            return string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase)
                || string.Equals(path, wanted, StringComparison.OrdinalIgnoreCase)
                || path.Length > 6 && string.Equals(path.Substring(0, path.Length - 6), wanted, StringComparison.OrdinalIgnoreCase);
        }

        private static bool CheckIndex(int index, string requested)
        {
            if (index >= 0 && index < _buildScenes.Count)
            {
                return true;
            }
            Debug.LogError("Scene '" + requested + "' couldn't be loaded because it has not been added to the build settings.");
            return false;
        }

        private static AsyncOperation Enqueue(Pending pending)
        {
            pending.Operation = new AsyncOperation();
            pending.RequestFrame = Time.frameCount;
            _queue.Add(pending);
            Engine.OnUpdate -= Pump;
            Engine.OnUpdate += Pump;
            return pending.Operation;
        }

        // Runs once a frame while operations wait: one at a time, in order, never on the frame they were asked for.
        private static void Pump()
        {
            while (_queue.Count > 0)
            {
                Pending head = _queue[0];
                if (Time.frameCount <= head.RequestFrame)
                {
                    return;
                }
                if (head.BuildIndex >= 0)
                {
                    head.Operation.progress = 0.9f;
                    if (!head.Operation.allowSceneActivation)
                    {
                        return;
                    }
                    _queue.RemoveAt(0);
                    Load(head.BuildIndex, head.Mode);
                }
                else
                {
                    _queue.RemoveAt(0);
                    Unload(head.UnloadHandle);
                }
                head.Operation.Finish();
            }
            Engine.OnUpdate -= Pump;
        }

        private static void Load(int buildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneRecord loaded in new List<SceneRecord>(_scenes.Values))
                {
                    Unload(loaded.Handle);
                }
            }
            var record = new SceneRecord
            {
                Handle = _nextHandle++,
                Name = _buildScenes[buildIndex].Name,
                Path = PathOf(buildIndex),
                BuildIndex = buildIndex,
                IsLoaded = true
            };
            _scenes[record.Handle] = record;
            var scene = new Scene(record.Handle);
            if (mode == LoadSceneMode.Single || _activeHandle == 0)
            {
                _activeHandle = record.Handle;
            }
            Engine.CurrentSceneHandle = record.Handle;
            try
            {
                _buildScenes[buildIndex].Build?.Invoke(scene);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Engine.CurrentSceneHandle = _activeHandle;
            }
            sceneLoaded?.Invoke(scene, mode);
        }

        private static void Unload(int handle)
        {
            if (!_scenes.TryGetValue(handle, out SceneRecord record))
            {
                return;
            }
            // No sceneUnloaded event is raised for the unloaded scene, unlike Unity.
            GameObject[] roots = new Scene(handle).GetRootGameObjects();
            record.IsLoaded = false;
            foreach (GameObject root in roots)
            {
                if (root != null)
                {
                    Object.DestroyImmediate(root);
                }
            }
            _scenes.Remove(handle);
            // The active scene passes to another loaded scene, or to none, without the
            // activeSceneChanged event that Unity raises.
            if (_activeHandle == handle)
            {
                _activeHandle = 0;
                foreach (SceneRecord other in _scenes.Values)
                {
                    if (other.IsLoaded)
                    {
                        _activeHandle = other.Handle;
                        break;
                    }
                }
                Engine.CurrentSceneHandle = _activeHandle;
            }
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => SceneManager.PathOf(buildIndex);
    }
}
