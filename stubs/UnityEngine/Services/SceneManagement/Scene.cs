// Stand-in for UnityEngine.SceneManagement.Scene (Unity engine): a handle to a scene kept by the SceneManager stand-in.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;

        internal Scene(int handle)
        {
            _handle = handle;
        }

        public int handle => _handle;

        public string name => SceneManager.Record(_handle)?.Name ?? "";

        public int buildIndex => SceneManager.Record(_handle)?.BuildIndex ?? -1;

        public bool isLoaded => SceneManager.Record(_handle)?.IsLoaded ?? false;

        public bool IsValid() => SceneManager.Record(_handle) != null;

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            // An invalid scene gives an empty array here; Unity throws an ArgumentException when
            // asked for the roots of a scene that is not loaded.
            if (!IsValid())
            {
                return roots.ToArray();
            }
            foreach (GameObject root in Engine.AllRootObjects)
            {
                if (root != null && root.scene._handle == _handle)
                {
                    roots.Add(root);
                }
            }
            return roots.ToArray();
        }

        public bool Equals(Scene other) => _handle == other._handle;

        public override bool Equals(object obj) => obj is Scene other && Equals(other);

        public override int GetHashCode() => _handle;

        public static bool operator ==(Scene lhs, Scene rhs) => lhs._handle == rhs._handle;

        public static bool operator !=(Scene lhs, Scene rhs) => lhs._handle != rhs._handle;
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }
}
