// Stand-in for UnityEngine.GameObject (Unity engine): components, active state with the life cycle it drives, tags, layers, scene membership and the name/tag queries.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal int m_SceneHandle;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            m_Name = name ?? "";
            m_IsAsset = Engine.CreatingAssets;
            m_SceneHandle = m_IsAsset ? 0 : Engine.CurrentSceneHandle;
            bool rect = false;
            if (components != null)
            {
                foreach (Type t in components)
                {
                    if (t == typeof(RectTransform))
                    {
                        rect = true;
                    }
                }
            }

            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.RegisterGameObject(this);
            if (components != null)
            {
                foreach (Type t in components)
                {
                    if (t != null && !typeof(Transform).IsAssignableFrom(t))
                    {
                        AddComponent(t);
                    }
                }
            }
        }

        // Internal constructor for clones: no components, no registration yet.
        internal GameObject(string name, bool rect, bool forClone)
        {
            m_Name = name ?? "";
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed)
                {
                    return false;
                }

                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    GameObject go = t.m_GameObject;
                    if (!go.m_ActiveSelf || go.m_IsAsset)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public string tag
        {
            get => m_Tag;
            // Any string is accepted as a tag in this stub, and null or empty becomes "Untagged";
            // Unity accepts only tags defined in the project and reports an error for any other.
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>
        /// Any int is kept as the layer in this stub; Unity accepts only layers 0 to 31 and logs an
        /// error otherwise.
        /// </summary>
        public int layer { get; set; }

        public Scene scene => new Scene(m_SceneHandle);

        public bool CompareTag(string tag)
        {
            // Only compares strings in this stub, so an undefined tag simply gives false; Unity
            // reports an error for a tag that is not defined.
            return m_Tag == tag;
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value)
            {
                return;
            }

            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (!was && now)
            {
                Engine.ActivateHierarchy(this);
            }
            else if (was && !now)
            {
                Engine.DeactivateHierarchy(this);
            }
        }

        internal void SetSceneHandleRecursive(int handle)
        {
            m_SceneHandle = handle;
            foreach (Transform child in m_Transform.m_Children)
            {
                child.m_GameObject.SetSceneHandleRecursive(handle);
            }
        }

        // Components

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed || componentType == null)
            {
                return null;
            }

            if (componentType == typeof(RectTransform))
            {
                return Engine.EnsureRectTransform(this);
            }

            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType) || typeof(Transform).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: cannot add a component of type " + componentType.FullName);
                return null;
            }

            Engine.AddRequiredComponents(this, componentType);
            Component c;
            try
            {
                c = Engine.CreateComponent(componentType);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }

            c.m_GameObject = this;
            m_Components.Add(c);
            if (activeInHierarchy)
            {
                Engine.AwakeAndEnable(c);
            }

            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)FindComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return FindComponent(type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = (T)(object)FindComponent(typeof(T));
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = FindComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            CollectComponents(type, list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T t)
                {
                    results.Add(t);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)FindInChildren(typeof(T), false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)FindInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return FindInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            var list = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, list);
            foreach (Component c in list)
            {
                results.Add((T)(object)c);
            }
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)FindInParent(typeof(T), false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return (T)(object)FindInParent(typeof(T), includeInactive);
        }

        public Component GetComponentInParent(Type type)
        {
            return FindInParent(type, false);
        }

        internal Component FindComponent(Type type)
        {
            if (m_Destroyed)
            {
                return null;
            }

            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }

            return null;
        }

        internal void CollectComponents(Type type, List<Component> list)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    list.Add(c);
                }
            }
        }

        internal Component FindInChildren(Type type, bool includeInactive)
        {
            if (m_Destroyed || (!includeInactive && !activeInHierarchy))
            {
                return null;
            }

            Component c = FindComponent(type);
            if (c != null)
            {
                return c;
            }

            foreach (Transform child in m_Transform.m_Children)
            {
                c = child.m_GameObject.FindInChildren(type, includeInactive);
                if (c != null)
                {
                    return c;
                }
            }

            return null;
        }

        internal void CollectInChildren(Type type, bool includeInactive, List<Component> list)
        {
            if (m_Destroyed || (!includeInactive && !activeInHierarchy))
            {
                return;
            }

            CollectComponents(type, list);
            foreach (Transform child in m_Transform.m_Children)
            {
                child.m_GameObject.CollectInChildren(type, includeInactive, list);
            }
        }

        internal Component FindInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }

                Component c = go.FindComponent(type);
                if (c != null)
                {
                    return c;
                }
            }

            return null;
        }

        // Makes the object with a mesh filter, a renderer and the matching collider (no mesh data here).
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Cylinder gets a MeshCollider in this stub, while Unity gives its cylinder primitive
            // a CapsuleCollider; any component type not found in this assembly is left out without
            // a message.
            string collider = type == PrimitiveType.Sphere ? "SphereCollider" : type == PrimitiveType.Capsule ? "CapsuleCollider" : type == PrimitiveType.Cube ? "BoxCollider" : "MeshCollider";
            foreach (string name in new[] { "UnityEngine.MeshFilter", "UnityEngine.MeshRenderer", "UnityEngine." + collider })
            {
                Type t = typeof(GameObject).Assembly.GetType(name);
                if (t != null)
                {
                    go.AddComponent(t);
                }
            }

            return go;
        }

        // Finding objects by name and tag

        public static GameObject Find(string name)
        {
            return Engine.FindGameObject(name);
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // An undefined tag just gives null or an empty result in this stub; Unity reports an
            // error for a tag that is not defined.
            foreach (GameObject go in Engine.LiveGameObjects())
            {
                if (go.m_Tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }

            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (GameObject go in Engine.LiveGameObjects())
            {
                if (go.m_Tag == tag && go.activeInHierarchy)
                {
                    list.Add(go);
                }
            }

            return list.ToArray();
        }
    }
}
