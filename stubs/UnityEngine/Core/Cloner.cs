// Stand-in for Unity's object cloning behind Object.Instantiate (Unity engine): copies a GameObject hierarchy and its components' serialized fields, remapping references inside the copy.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Field rules: fields declared by game types follow Unity's serializer (public or [SerializeField], not
    // [NonSerialized], not readonly, of a serializable type; null plain classes, lists and arrays come out as new
    // empty ones, null strings as ""). Fields declared by stand-in types (standing in for the engine's native data)
    // are all copied except delegates. Object references to objects inside the copied hierarchy point to the copies.
    internal static class Cloner
    {
        private const int MaxDepth = 10;
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly s_StubAssembly = typeof(Object).Assembly;
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        private static readonly ConcurrentDictionary<Type, bool> s_PlainValue = new ConcurrentDictionary<Type, bool>();

        private sealed class RefComparer : IEqualityComparer<object>
        {
            public static readonly RefComparer Instance = new RefComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            switch (original)
            {
                case GameObject go:
                    return CloneHierarchy(go, parent, worldPositionStays, position, rotation, out _);
                case Component c:
                    CloneHierarchy(c.gameObject, parent, worldPositionStays, position, rotation, out Dictionary<object, object> map);
                    return (Object)map[c];
                case ScriptableObject so:
                    return CloneScriptableObject(so);
                default:
                    return CloneOther(original);
            }
        }

        private static GameObject CloneHierarchy(GameObject src, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(RefComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CreateShell(src, map, pairs);
            root.m_Name = src.m_Name + "(Clone)";

            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                if (pair.Key is ISerializationCallbackReceiver before)
                {
                    Guard(before.OnBeforeSerialize);
                }

                CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
            }

            int handle = parent != null ? parent.m_GameObject.m_SceneHandle : Engine.CurrentSceneHandle;
            Register(root, handle);
            Transform rt = root.m_Transform;
            if (parent != null && !parent.m_Destroyed)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                if (position.HasValue)
                {
                    rt.position = position.Value;
                    rt.rotation = rotation.Value;
                }
                else if (worldPositionStays)
                {
                    rt.position = src.m_Transform.position;
                    rt.rotation = src.m_Transform.rotation;
                    Vector3 ls = src.m_Transform.lossyScale;
                    Vector3 ps = parent.lossyScale;
                    rt.localScale = new Vector3(Div(ls.x, ps.x), Div(ls.y, ps.y), Div(ls.z, ps.z));
                }
            }
            else if (position.HasValue)
            {
                rt.m_LocalPosition = position.Value;
                rt.m_LocalRotation = rotation.Value;
            }

            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                if (pair.Value is ISerializationCallbackReceiver after)
                {
                    Guard(after.OnAfterDeserialize);
                }
            }

            if (root.activeInHierarchy)
            {
                Engine.ActivateHierarchy(root);
            }

            return root;
        }

        private static float Div(float a, float b)
        {
            return Math.Abs(b) < 1e-12f ? a : a / b;
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void Register(GameObject go, int handle)
        {
            go.m_SceneHandle = handle;
            Engine.RegisterGameObject(go);
            foreach (Transform child in go.m_Transform.m_Children)
            {
                Register(child.m_GameObject, handle);
            }
        }

        private static GameObject CreateShell(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            Transform st = src.m_Transform;
            var go = new GameObject(src.m_Name, st is RectTransform, true);
            go.tag = src.tag;
            go.layer = src.layer;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.hideFlags = src.hideFlags;
            Transform t = go.m_Transform;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform srcRect)
            {
                ((RectTransform)t).CopyRectFrom(srcRect);
            }

            map[src] = go;
            map[st] = t;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }

                Component copy = Engine.CreateComponent(c.GetType());
                copy.m_GameObject = go;
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).m_Enabled = b.m_Enabled;
                }

                copy.hideFlags = c.hideFlags;
                go.m_Components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }

            foreach (Transform child in st.m_Children)
            {
                if (child.m_Destroyed)
                {
                    continue;
                }

                GameObject childCopy = CreateShell(child.m_GameObject, map, pairs);
                childCopy.m_Transform.m_Parent = t;
                t.m_Children.Add(childCopy.m_Transform);
            }

            return go;
        }

        private static ScriptableObject CloneScriptableObject(ScriptableObject src)
        {
            var copy = (ScriptableObject)NewInstance(src.GetType());
            var map = new Dictionary<object, object>(RefComparer.Instance) { [src] = copy };
            if (src is ISerializationCallbackReceiver before)
            {
                Guard(before.OnBeforeSerialize);
            }

            CopyFields(src, copy, src.GetType(), map, 0);
            copy.m_Name = src.m_Name + "(Clone)";
            copy.hideFlags = src.hideFlags;
            if (copy is ISerializationCallbackReceiver after)
            {
                Guard(after.OnAfterDeserialize);
            }

            Engine.InitScriptableObject(copy);
            return copy;
        }

        private static Object CloneOther(Object src)
        {
            var copy = (Object)NewInstance(src.GetType());
            var map = new Dictionary<object, object>(RefComparer.Instance) { [src] = copy };
            CopyFields(src, copy, src.GetType(), map, 0);
            copy.m_Name = src.m_Name + "(Clone)";
            copy.hideFlags = src.hideFlags;
            return copy;
        }

        private static object NewInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return Uninitialized(type);
            }
            catch (TargetInvocationException)
            {
                return Uninitialized(type);
            }
        }

        private static object Uninitialized(Type type)
        {
            object instance = RuntimeHelpers.GetUninitializedObject(type);
            if (instance is Object o)
            {
                o.m_InstanceID = Object.NewInstanceId();
                o.m_Name = "";
            }

            return instance;
        }

        // Copies the fields of src into dst for the class chain of type, stopping at the engine's base classes.
        private static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t != null && !Engine.IsEngineBase(t) && t != typeof(Transform) && t != typeof(GameObject) && t != typeof(ValueType); t = t.BaseType)
            {
                bool stub = t.Assembly == s_StubAssembly;
                foreach (FieldInfo f in FieldsOf(t))
                {
                    object value = f.GetValue(src);
                    f.SetValue(dst, stub ? CopyStubValue(value, map, depth) : CopyValue(value, f.FieldType, map, depth));
                }
            }
        }

        private static FieldInfo[] FieldsOf(Type t)
        {
            return s_Fields.GetOrAdd(t, type =>
            {
                bool stub = type.Assembly == s_StubAssembly;
                var list = new List<FieldInfo>();
                foreach (FieldInfo f in type.GetFields(InstanceFields))
                {
                    if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute)) || IsDelegateLike(f.FieldType))
                    {
                        continue;
                    }

                    // Game fields pass only by the rule below, which never looks at
                    // [SerializeReference]: an interface-, abstract- or object-typed field is left
                    // out, whereas Unity serializes such a field when it carries
                    // [SerializeReference].
                    if (stub)
                    {
                        list.Add(f);
                    }
                    else if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType, 0))
                    {
                        list.Add(f);
                    }
                }

                return list.ToArray();
            });
        }

        private static bool IsDelegateLike(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t))
            {
                return true;
            }

            Type element = ElementType(t);
            return element != null && typeof(Delegate).IsAssignableFrom(element);
        }

        private static Type ElementType(Type t)
        {
            if (t.IsArray)
            {
                return t.GetElementType();
            }

            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return t.GetGenericArguments()[0];
            }

            return null;
        }

        // Unity's rules for a serializable field type.
        private static bool IsSerializable(Type t, int level)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }

            if (level == 0 && (t.IsArray && t.GetArrayRank() == 1 || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                return IsSerializable(ElementType(t), 1);
            }

            if (t.IsArray || t.IsInterface || t.IsAbstract || t == typeof(object) || t.IsPointer || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }

            if (t.IsGenericType && !t.IsDefined(typeof(SerializableAttribute), false))
            {
                return false;
            }

            if (t.Assembly == s_StubAssembly)
            {
                return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false) || (t.Namespace ?? "").StartsWith("UnityEngine", StringComparison.Ordinal);
            }

            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsPlainValue(Type t)
        {
            return s_PlainValue.GetOrAdd(t, type =>
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type ft = f.FieldType;
                    if (!ft.IsPrimitive && !ft.IsEnum && !ft.IsPointer && (!ft.IsValueType || ft == type || !IsPlainValue(ft)))
                    {
                        return false;
                    }
                }

                return true;
            });
        }

        // Game-declared field: Unity's serializer semantics.
        private static object CopyValue(object value, Type declared, Dictionary<object, object> map, int depth)
        {
            if (value == null)
            {
                return depth < MaxDepth ? CreateDefault(declared, depth) : null;
            }

            if (value is Object o)
            {
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            }

            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string)
            {
                return value;
            }

            if (type.IsArray)
            {
                var src = (Array)value;
                Type element = type.GetElementType();
                Array copy = Array.CreateInstance(element, src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    copy.SetValue(CopyValue(src.GetValue(i), element, map, depth + 1), i);
                }

                return copy;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, element, map, depth + 1));
                }

                return copy;
            }

            if (type.IsValueType && IsPlainValue(type))
            {
                return value;
            }

            if (depth >= MaxDepth)
            {
                return type.IsValueType ? value : null;
            }

            object result = type.IsValueType ? RuntimeHelpers.GetUninitializedObject(type) : NewInstance(type);
            // As the engine: a serializable class nested in a field gets its own serialization callbacks.
            if (value is ISerializationCallbackReceiver before)
            {
                Guard(before.OnBeforeSerialize);
            }

            CopyFields(value, result, type, map, depth + 1);
            if (result is ISerializationCallbackReceiver after)
            {
                Guard(after.OnAfterDeserialize);
            }

            return result;
        }

        private static object CreateDefault(Type declared, int depth)
        {
            if (declared == typeof(string))
            {
                return "";
            }

            if (declared.IsArray)
            {
                return Array.CreateInstance(declared.GetElementType(), 0);
            }

            if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(declared);
            }

            if (declared.IsValueType || typeof(Object).IsAssignableFrom(declared) || declared.IsAbstract || declared.IsInterface)
            {
                return null;
            }

            object instance = NewInstance(declared);
            FillDefaults(instance, declared, depth + 1);
            return instance;
        }

        [ThreadStatic]
        private static List<Type> s_FillPath;

        // Gives a fresh plain object what Unity's deserializer would: no null plain class, list, array or string.
        // A class already being filled further up is left null (no endless self-nesting).
        private static void FillDefaults(object instance, Type type, int depth)
        {
            s_FillPath ??= new List<Type>();
            if (depth >= MaxDepth || s_FillPath.Contains(type))
            {
                return;
            }

            s_FillPath.Add(type);
            try
            {
                FillFields(instance, type, depth);
            }
            finally
            {
                s_FillPath.RemoveAt(s_FillPath.Count - 1);
            }
        }

        private static void FillFields(object instance, Type type, int depth)
        {

            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t.Assembly == s_StubAssembly)
                {
                    continue;
                }

                foreach (FieldInfo f in FieldsOf(t))
                {
                    if (f.GetValue(instance) == null && !s_FillPath.Contains(f.FieldType))
                    {
                        object value = CreateDefault(f.FieldType, depth);
                        if (value != null)
                        {
                            f.SetValue(instance, value);
                        }
                    }
                }
            }
        }

        // Stand-in-declared field: the engine's own data, copied whole.
        private static object CopyStubValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }

            if (value is Object o)
            {
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            }

            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || (type.IsValueType && IsPlainValue(type)))
            {
                return value;
            }

            if (depth >= MaxDepth)
            {
                return value;
            }

            if (type.IsArray)
            {
                var src = (Array)value;
                if (src.Rank != 1)
                {
                    return src.Clone();
                }

                Array copy = Array.CreateInstance(type.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    copy.SetValue(CopyStubValue(src.GetValue(i), map, depth + 1), i);
                }

                return copy;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyStubValue(item, map, depth + 1));
                }

                return copy;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    copy[CopyStubValue(entry.Key, map, depth + 1)] = CopyStubValue(entry.Value, map, depth + 1);
                }

                return copy;
            }

            if (type.IsValueType)
            {
                object boxed = RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, boxed, type, map, depth + 1);
                return boxed;
            }

            if (IsSerializable(type, 1))
            {
                object copy = NewInstance(type);
                CopyFields(value, copy, type, map, depth + 1);
                return copy;
            }

            return value;
        }
    }
}
