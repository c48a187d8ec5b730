// Stand-in for UnityEngine.Object (Unity engine): identity, names, Unity's "destroyed == null", Instantiate as a deep copy, Destroy and the Find* queries over the stand-in engine's objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceId;

        internal int m_InstanceID;
        internal string m_Name = "";
        internal bool m_Destroyed;

        public HideFlags hideFlags { get; set; }

        public Object()
        {
            m_InstanceID = NewInstanceId();
        }

        internal static int NewInstanceId()
        {
            // Ids here only count up from 1; Unity gives objects made at run time negative ids and
            // assets positive ones, so the sign carries no meaning in this stub.
            return System.Threading.Interlocked.Increment(ref s_NextInstanceId);
        }

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName()
        {
            return m_Name;
        }

        internal virtual void SetName(string value)
        {
            m_Name = value ?? "";
        }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        public EntityId GetEntityId()
        {
            return new EntityId(m_InstanceID);
        }

        public override string ToString()
        {
            return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return m_Destroyed;
            }

            return other is Object o && this == o;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.m_Destroyed;
            bool yNull = ReferenceEquals(y, null) || y.m_Destroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }

            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null) && !exists.m_Destroyed;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, true, position, rotation);
        }

        // Destroy

        public static void Destroy(Object obj)
        {
            Engine.ScheduleDestroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component c)
            {
                go = c.gameObject;
            }

            if (go != null)
            {
                // The target's whole root is moved here whatever the target; Unity applies
                // DontDestroyOnLoad only to root objects, or components on them, and warns
                // otherwise.
                go.transform.root.gameObject.SetSceneHandleRecursive(SceneManagement.SceneManager.DontDestroyOnLoadScene.handle);
            }
        }

        // Find

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)Engine.FindFirst(typeof(T), false);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return ToArray<T>(Engine.FindAll(typeof(T), false));
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return ToArray<T>(Engine.FindAll(typeof(T), includeInactive));
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return ToArray<T>(Sorted(Engine.FindAll(typeof(T), false), sortMode));
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            return ToArray<T>(Engine.FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include));
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return ToArray<T>(Sorted(Engine.FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include), sortMode));
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            return (T)Engine.FindFirst(typeof(T), false);
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return (T)Engine.FindFirst(typeof(T), false);
        }

        private static List<Object> Sorted(List<Object> list, FindObjectsSortMode sortMode)
        {
            if (sortMode == FindObjectsSortMode.InstanceID)
            {
                list.Sort((a, b) => a.m_InstanceID.CompareTo(b.m_InstanceID));
            }

            return list;
        }

        private static T[] ToArray<T>(List<Object> list) where T : Object
        {
            var result = new T[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                result[i] = (T)list[i];
            }

            return result;
        }
    }

    // Stand-in for UnityEngine.EntityId (Unity engine): the identity of an object, here its instance id.
    public readonly struct EntityId : IEquatable<EntityId>
    {
        private readonly int m_Id;

        internal EntityId(int id)
        {
            m_Id = id;
        }

        public bool Equals(EntityId other)
        {
            return m_Id == other.m_Id;
        }

        public override bool Equals(object obj)
        {
            return obj is EntityId other && Equals(other);
        }

        public override int GetHashCode()
        {
            return m_Id;
        }

        public override string ToString()
        {
            return m_Id.ToString();
        }
    }
}
