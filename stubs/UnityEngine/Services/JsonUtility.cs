// Stand-in for UnityEngine.JsonUtility (Unity engine): Unity's serialization rules (public and [SerializeField] fields of [Serializable] types) over Newtonsoft.Json's JObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            if (obj is Object && !(obj is MonoBehaviour || obj is ScriptableObject))
            {
                throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            }
            Type type = obj.GetType();
            JObject root = obj is Object || JsonRules.CanHoldFields(type) ? JsonRules.WriteFields(obj, 0) : new JObject();
            using var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                root.WriteTo(writer);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (type.IsAbstract || type.IsInterface || typeof(Object).IsAssignableFrom(type) || !JsonRules.CanHoldFields(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            JObject root = JsonRules.Parse(json);
            object target = JsonRules.Construct(type);
            JsonRules.ReadFields(root, target, true, 0);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            if (objectToOverwrite == null)
            {
                throw new ArgumentNullException(nameof(objectToOverwrite));
            }
            if (objectToOverwrite is Object && !(objectToOverwrite is MonoBehaviour || objectToOverwrite is ScriptableObject))
            {
                throw new ArgumentException("Engine types cannot be overwritten from JSON outside of the Editor.");
            }
            JObject root = JsonRules.Parse(json);
            JsonRules.ReadFields(root, objectToOverwrite, false, 0);
        }
    }

    // Which fields Unity serializes, and how each kind of value is written and read.
    internal static class JsonRules
    {
        internal enum Kind
        {
            Unsupported,
            Primitive,
            Enum,
            UnityObject,
            Custom,
            List,
            Array
        }

        private const int MaxDepth = 10;
        private static readonly Assembly StubAssembly = typeof(JsonUtility).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, Kind> _kinds = new Dictionary<Type, Kind>();

        internal static JObject Parse(string json)
        {
            JToken token;
            try
            {
                using var reader = new JsonTextReader(new StringReader(json))
                {
                    DateParseHandling = DateParseHandling.None,
                    FloatParseHandling = FloatParseHandling.Double
                };
                token = JToken.ReadFrom(reader);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            if (token is not JObject obj)
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            return obj;
        }

        internal static Kind KindOf(Type type)
        {
            lock (_kinds)
            {
                if (_kinds.TryGetValue(type, out Kind known))
                {
                    return known;
                }
            }
            Kind kind = Classify(type);
            lock (_kinds)
            {
                _kinds[type] = kind;
            }
            return kind;
        }

        private static Kind Classify(Type type)
        {
            if (type.IsPrimitive && type != typeof(IntPtr) && type != typeof(UIntPtr) || type == typeof(string))
            {
                return Kind.Primitive;
            }
            if (type.IsEnum)
            {
                return Kind.Enum;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return Kind.UnityObject;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsElement(type.GetElementType()) ? Kind.Array : Kind.Unsupported;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsElement(type.GetGenericArguments()[0]) ? Kind.List : Kind.Unsupported;
            }
            if (type.IsAbstract || type.IsInterface || type.IsPointer || type.IsByRef || typeof(Delegate).IsAssignableFrom(type))
            {
                return Kind.Unsupported;
            }
            if (type.Namespace != null && (type.Namespace == "System" || type.Namespace.StartsWith("System.", StringComparison.Ordinal)))
            {
                return Kind.Unsupported;
            }
            if (type.IsValueType && type.Assembly == StubAssembly)
            {
                return Kind.Custom;
            }
#pragma warning disable SYSLIB0050
            return (type.Attributes & TypeAttributes.Serializable) != 0 ? Kind.Custom : Kind.Unsupported;
#pragma warning restore SYSLIB0050
        }

        private static bool IsElement(Type type)
        {
            Kind kind = KindOf(type);
            return kind != Kind.Unsupported && kind != Kind.List && kind != Kind.Array;
        }

        internal static bool CanHoldFields(Type type)
        {
            Kind kind = KindOf(type);
            return kind == Kind.Custom || kind == Kind.Unsupported && !type.IsPrimitive && !type.IsArray && type != typeof(string);
        }

        internal static FieldInfo[] FieldsOf(Type type)
        {
            lock (_fields)
            {
                if (_fields.TryGetValue(type, out FieldInfo[] known))
                {
                    return known;
                }
            }
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                if (t.Assembly == StubAssembly && typeof(Object).IsAssignableFrom(t))
                {
                    break;
                }
                chain.Add(t);
            }
            chain.Reverse();
            // Engine types (and other stand-in structs) are written by their whole layout, as Unity's native ones are.
            bool engineType = type.Assembly == StubAssembly
                && (type.IsValueType || type.Namespace != null && type.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal));
            var result = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!engineType && (field.IsInitOnly || !field.IsPublic && !field.IsDefined(typeof(SerializeField), true)))
                    {
                        continue;
                    }
                    if (KindOf(field.FieldType) == Kind.Unsupported)
                    {
                        continue;
                    }
                    result.Add(field);
                }
            }
            FieldInfo[] fields = result.ToArray();
            lock (_fields)
            {
                _fields[type] = fields;
            }
            return fields;
        }

        internal static JObject WriteFields(object target, int depth)
        {
            if (target is ISerializationCallbackReceiver receiver)
            {
                receiver.OnBeforeSerialize();
            }
            var obj = new JObject();
            foreach (FieldInfo field in FieldsOf(target.GetType()))
            {
                JToken value = Write(field.GetValue(target), field.FieldType, depth + 1);
                if (value != null)
                {
                    obj[field.Name] = value;
                }
            }
            return obj;
        }

        private static JToken Write(object value, Type type, int depth)
        {
            switch (KindOf(type))
            {
                case Kind.Primitive:
                    if (type == typeof(string))
                    {
                        return new JValue((string)value ?? "");
                    }
                    if (type == typeof(char))
                    {
                        return new JValue((int)(char)value);
                    }
                    return (JValue)JToken.FromObject(value);
                case Kind.Enum:
                    Type underlying = Enum.GetUnderlyingType(type);
                    return underlying == typeof(ulong)
                        ? new JValue(Convert.ToUInt64(value, CultureInfo.InvariantCulture))
                        : new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                case Kind.UnityObject:
                    Object reference = value as Object;
                    return new JObject { ["instanceID"] = reference != null ? reference.GetInstanceID() : 0 };
                case Kind.Custom:
                    if (depth > MaxDepth)
                    {
                        return null;
                    }
                    return WriteFields(value ?? Construct(type), depth);
                case Kind.List:
                case Kind.Array:
                    Type element = ElementOf(type);
                    var array = new JArray();
                    if (value is IEnumerable items)
                    {
                        foreach (object item in items)
                        {
                            JToken token = Write(item, element, depth);
                            if (token != null)
                            {
                                array.Add(token);
                            }
                        }
                    }
                    return array;
                default:
                    return null;
            }
        }

        internal static void ReadFields(JObject obj, object target, bool fillMissing, int depth)
        {
            foreach (FieldInfo field in FieldsOf(target.GetType()))
            {
                JToken token = Find(obj, field);
                object current = field.GetValue(target);
                if (token != null)
                {
                    field.SetValue(target, Read(token, field.FieldType, current, depth + 1, fillMissing));
                }
                else if (fillMissing && current == null)
                {
                    field.SetValue(target, DefaultOf(field.FieldType, depth + 1));
                }
            }
            if (target is ISerializationCallbackReceiver receiver)
            {
                receiver.OnAfterDeserialize();
            }
        }

        private static JToken Find(JObject obj, FieldInfo field)
        {
            if (obj.TryGetValue(field.Name, out JToken token))
            {
                return token;
            }
            foreach (Attribute attribute in field.GetCustomAttributes(false))
            {
                if (attribute.GetType().Name == "FormerlySerializedAsAttribute"
                    && attribute.GetType().GetProperty("oldName")?.GetValue(attribute) is string oldName
                    && obj.TryGetValue(oldName, out token))
                {
                    return token;
                }
            }
            return null;
        }

        private static object Read(JToken token, Type type, object current, int depth, bool fill)
        {
            switch (KindOf(type))
            {
                case Kind.Primitive:
                    return ReadPrimitive(token, type, current);
                case Kind.Enum:
                    return ReadEnum(token, type, current);
                case Kind.UnityObject:
                    if (token is JObject reference && reference.TryGetValue("instanceID", out JToken id) && id.Type == JTokenType.Integer)
                    {
                        return FindObject(id.Value<int>(), type);
                    }
                    return token.Type == JTokenType.Null ? null : current;
                case Kind.Custom:
                    if (depth > MaxDepth)
                    {
                        return current;
                    }
                    if (token is JObject fields)
                    {
                        object target = current ?? Construct(type);
                        ReadFields(fields, target, fill || current == null, depth);
                        return target;
                    }
                    return current ?? DefaultOf(type, depth);
                case Kind.List:
                case Kind.Array:
                    if (token is not JArray array)
                    {
                        return current ?? DefaultOf(type, depth);
                    }
                    Type element = ElementOf(type);
                    var items = new List<object>();
                    foreach (JToken item in array)
                    {
                        items.Add(Read(item, element, null, depth, fill));
                    }
                    if (type.IsArray)
                    {
                        Array result = Array.CreateInstance(element, items.Count);
                        for (int i = 0; i < items.Count; i++)
                        {
                            result.SetValue(items[i], i);
                        }
                        return result;
                    }
                    var list = (IList)(current ?? Activator.CreateInstance(type));
                    list.Clear();
                    foreach (object item in items)
                    {
                        list.Add(item);
                    }
                    return list;
                default:
                    return current;
            }
        }

        private static object ReadPrimitive(JToken token, Type type, object current)
        {
            if (type == typeof(string))
            {
                return token is JValue v && v.Value != null ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : "";
            }
            if (token is not JValue value || value.Value == null)
            {
                return current ?? Activator.CreateInstance(type);
            }
            try
            {
                if (type == typeof(char))
                {
                    return value.Type == JTokenType.String ? ((string)value.Value + "\0")[0] : (char)Convert.ToUInt16(value.Value, CultureInfo.InvariantCulture);
                }
                return Convert.ChangeType(value.Value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return current ?? Activator.CreateInstance(type);
            }
        }

        private static object ReadEnum(JToken token, Type type, object current)
        {
            if (token is JValue value)
            {
                if (value.Type == JTokenType.Integer)
                {
                    return Enum.ToObject(type, value.Value);
                }
                if (value.Type == JTokenType.String && Enum.TryParse(type, (string)value.Value, true, out object parsed))
                {
                    return parsed;
                }
            }
            return current ?? Activator.CreateInstance(type);
        }

        private static Type ElementOf(Type type) => type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];

        // What Unity's deserializer leaves in a field it has no data for: never a null string, list or serializable object.
        private static object DefaultOf(Type type, int depth)
        {
            switch (KindOf(type))
            {
                case Kind.Primitive:
                    return type == typeof(string) ? "" : Activator.CreateInstance(type);
                case Kind.Enum:
                    return Activator.CreateInstance(type);
                case Kind.List:
                    return Activator.CreateInstance(type);
                case Kind.Array:
                    return Array.CreateInstance(type.GetElementType(), 0);
                case Kind.Custom:
                    if (depth > MaxDepth)
                    {
                        return type.IsValueType ? Activator.CreateInstance(type) : null;
                    }
                    object target = Construct(type);
                    FillNulls(target, depth);
                    return target;
                default:
                    return null;
            }
        }

        private static void FillNulls(object target, int depth)
        {
            foreach (FieldInfo field in FieldsOf(target.GetType()))
            {
                if (field.GetValue(target) == null)
                {
                    field.SetValue(target, DefaultOf(field.FieldType, depth + 1));
                }
            }
        }

        internal static object Construct(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        private static object FindObject(int instanceId, Type type)
        {
            if (instanceId == 0)
            {
                return null;
            }
            Object found = Resources.FindByInstanceId(instanceId);
            return found != null && type.IsInstanceOfType(found) ? found : null;
        }
    }
}
