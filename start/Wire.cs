// The start's scene-building helper: finds the game's classes by name (so the start compiles whatever game files are
// in the build), makes objects with them, sets serialized fields by reflection and fills the rest as Unity's
// deserializer would leave them (no null string, list, array or plain [Serializable] object; configs from data files;
// other references as blank placeholder objects of the field's type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Start
{
    public static class Wire
    {
        public static readonly Assembly Game = Assembly.Load("Game");
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static Dictionary<string, Type> s_Types;
        private static readonly HashSet<string> s_Missing = new HashSet<string>();
        private static readonly Dictionary<Type, Object> s_Configs = new Dictionary<Type, Object>();
        public static readonly List<string> BlankConfigs = new List<string>();
        private static readonly HashSet<Transform> s_PartObjects = new HashSet<Transform>();

        // What a game component's prefab holds besides its fields (Scenes fills it): per type name, object paths
        // under the component's object ("." for the object itself) and the components they carry.
        public static readonly Dictionary<string, (string Path, string[] Types)[]> Parts = new Dictionary<string, (string, string[])[]>();

        // Resources paths the game itself loads; other configs live at "Configs/<TypeName>", lists of them in the
        // folder "Configs/<TypeName>/".
        private static readonly Dictionary<string, string> s_ConfigPaths = new Dictionary<string, string>
        {
            ["LocalizationContainer"] = "LocalizationContainer",
            ["ProtoConfig"] = "ProtoConfig",
            ["DevOptions"] = "DevOptions",
            ["PPRHD_GameData"] = "PPRHD/PPRHD_GameData",
            ["PPRHD_VisualEffectsData"] = "PPRHD/PPRHD_VisualEffectsData",
        };

        // References the scenes leave unassigned ("Type.field"), which Fill leaves null as the deserializer does: the level
        // start's StartingPoint (the player stays where the level start, or a loaded save, puts him), the combat director's
        // player (it takes the player on start).
        private static readonly HashSet<string> s_Unassigned = new HashSet<string> { "PPRHD_info_player_start.StartingPoint", "PPRHD_combat_director.player" };

        // A game type by full or short name (else a stand-in type by full name); null, reported once, while its file is
        // left out of the build.
        public static Type T(string name)
        {
            if (Types().TryGetValue(name, out Type type) || (type = typeof(Engine).Assembly.GetType(name)) != null)
            {
                return type;
            }

            if (s_Missing.Add(name))
            {
                Console.WriteLine("[start] not in the build: " + name);
            }

            return null;
        }

        public static IEnumerable<Type> GameTypes() => Types().Values.Distinct();

        private static Dictionary<string, Type> Types()
        {
            if (s_Types != null)
            {
                return s_Types;
            }

            s_Types = new Dictionary<string, Type>();
            Type[] types;
            try
            {
                types = Game.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            foreach (Type t in types.Where(t => !t.IsNested))
            {
                s_Types.TryAdd(t.Name, t);
            }

            foreach (Type t in types)
            {
                s_Types[t.FullName] = t;
            }

            return s_Types;
        }

        // A new object, inactive when it is a root (scene builders switch roots on at the end).
        public static GameObject Obj(string name, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            else
            {
                go.SetActive(false);
            }

            return go;
        }

        public static Component Add(GameObject go, string typeName)
        {
            Type type = T(typeName);
            return type == null ? null : go.GetComponent(type) ?? go.AddComponent(type);
        }

        // An object named after the game component it holds; null when the type is not in the build.
        public static Component Make(string typeName, Transform parent = null)
        {
            Type type = T(typeName);
            return type == null ? null : Obj(type.Name, parent).AddComponent(type);
        }

        // A filled prefab holding one game component.
        public static Component Prefab(string typeName)
        {
            Type type = T(typeName);
            if (type == null)
            {
                return null;
            }

            Component c = Engine.CreatePrefab(type.Name, typeof(RectTransform), type).GetComponent(type);
            Fill(c);
            return c;
        }

        // Sets a field (any visibility, inherited) or property; a null target or a missing member is skipped.
        public static void Set(object target, string member, object value)
        {
            if (target == null)
            {
                return;
            }

            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(member, Fields);
                if (f != null)
                {
                    f.SetValue(target, Convert(value, f.FieldType));
                    return;
                }

                PropertyInfo p = t.GetProperty(member, Fields);
                if (p != null && p.CanWrite)
                {
                    p.SetValue(target, Convert(value, p.PropertyType));
                    return;
                }
            }

            Console.WriteLine("[start] " + target.GetType().Name + " has no member " + member);
        }

        public static object Get(object target, string member)
        {
            for (Type t = target?.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(member, Fields);
                if (f != null)
                {
                    return f.GetValue(target);
                }

                PropertyInfo p = t.GetProperty(member, Fields);
                if (p != null && p.CanRead && p.GetIndexParameters().Length == 0)
                {
                    return p.GetValue(target);
                }
            }

            return null;
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }

            if (value is Component c && type == typeof(GameObject))
            {
                return c.gameObject;
            }

            if (value is GameObject go && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }

            if (value is IEnumerable items && !(value is string))
            {
                Type element = ElementType(type);
                if (element != null)
                {
                    IList list = NewList(element);
                    foreach (object item in items)
                    {
                        list.Add(Convert(item, element));
                    }

                    return type.IsArray ? ToArray(list, element) : list;
                }
            }

            return value;
        }

        // Serialized fields: public or [SerializeField], not static, readonly or [NonSerialized].
        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object)
                 && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                chain.Insert(0, t);
            }

            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral)
                    {
                        continue;
                    }

                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                    {
                        yield return f;
                    }
                }
            }
        }

        // Fills the null serialized fields of a game component or config, as a loaded scene or asset has them.
        public static void Fill(object target, int depth = 0)
        {
            if (target == null || depth > 3)
            {
                return;
            }

            // The prefab's parts are there before its fields point at them (a list of tabs holds the tab parts).
            var parts = new List<(string Path, string[] Types)>();
            for (Type t = target.GetType(); t != null && target is Component; t = t.BaseType)
            {
                if (Parts.TryGetValue(t.Name.Split('`')[0], out (string Path, string[] Types)[] more))
                {
                    parts.AddRange(more);
                }
            }

            if (parts.Count > 0)
            {
                var owner = (Component)target;
                bool was = Engine.CreatingAssets;
                Engine.CreatingAssets = Engine.GetSceneHandle(owner.gameObject) == 0;
                foreach ((string path, string[] types) in parts)
                {
                    Transform at = owner.transform;
                    foreach (string part in path.Split('/').Where(p => p != "."))
                    {
                        at = at.Find(part) ?? Obj(part, at).transform;
                        s_PartObjects.Add(at);
                    }

                    foreach (string entry in types)
                    {
                        // "Type(field=value,...)": a component with serialized values of its prefab (enums, numbers, text).
                        string typeName = entry.Split('(')[0];
                        Type type = T(typeName);
                        if (type != null && typeof(Component).IsAssignableFrom(type) && at.GetComponent(type) == null)
                        {
                            Component c = at.gameObject.AddComponent(type);
                            Materialize(c);
                            if (c != null && type.Assembly == Game)
                            {
                                SetValues(c, entry.Length > typeName.Length ? entry.Substring(typeName.Length + 1).TrimEnd(')') : "");
                                Fill(c, depth + 1);
                            }
                        }
                    }
                }

                Engine.CreatingAssets = was;
            }

            FillFields(target, depth);
        }

        private static void SetValues(Component c, string values)
        {
            foreach (string pair in values.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=');
                FieldInfo f = SerializedFields(c.GetType()).FirstOrDefault(x => x.Name == kv[0].Trim());
                if (f != null)
                {
                    string v = kv[1].Trim();
                    if (typeof(Component).IsAssignableFrom(f.FieldType))
                    {
                        // A component field names the object under the part that holds it ("." the part itself).
                        f.SetValue(c, (v == "." ? c.transform : c.transform.Find(v))?.GetComponent(f.FieldType));
                        continue;
                    }

                    // A list of plain entries names each by its first text field, "|" between them (a tint per name).
                    if (ElementType(f.FieldType) is Type element && IsPlain(element))
                    {
                        f.SetValue(c, Convert(v.Split('|').Select(n => Named(element, n)).ToList(), f.FieldType));
                        continue;
                    }

                    // A config field names its data file in Configs/<Type>/ (as the asset the prefab points at).
                    f.SetValue(c, typeof(ScriptableObject).IsAssignableFrom(f.FieldType)
                        ? ConfigList(f.FieldType).FirstOrDefault(o => o.name == v) ?? LoadAs("Configs/" + f.FieldType.Name + "/" + v, f.FieldType)
                        : f.FieldType.IsEnum ? Enum.Parse(f.FieldType, v)
                        : System.Convert.ChangeType(v, f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }

        private static object Named(Type type, string name)
        {
            object entry = Activator.CreateInstance(type);
            Fill(entry, 1);
            SerializedFields(type).First(x => x.FieldType == typeof(string)).SetValue(entry, name);
            return entry;
        }

        private static void FillFields(object target, int depth)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object value = f.GetValue(target);
                if (f.FieldType.IsValueType && f.FieldType.Assembly == Game && !f.FieldType.IsEnum && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && depth < 3)
                {
                    // A plain struct: its strings and lists are filled in a boxed copy that is stored back.
                    FillFields(value, depth + 1);
                    f.SetValue(target, value);
                    continue;
                }

                if (value is Object uo ? uo != null : value != null)
                {
                    if (value is IList list && !(value is Array))
                    {
                        FillList(list, f, target, depth);
                    }

                    continue;
                }

                if (s_Unassigned.Contains(f.DeclaringType.Name + "." + f.Name))
                {
                    continue;
                }

                object made = Blank(f.FieldType, f.Name, target, depth);
                if (made != null)
                {
                    f.SetValue(target, made);
                }
            }
        }

        private static void FillList(IList list, FieldInfo f, object owner, int depth)
        {
            Type element = ElementType(f.FieldType);
            if (element == null || list.Count > 0)
            {
                if (element != null && IsPlain(element))
                {
                    foreach (object item in list)
                    {
                        Fill(item, depth + 1);
                    }
                }

                return;
            }

            foreach (Object item in Items(element, owner))
            {
                list.Add(item);
            }
        }

        // What a list or array of assets or components holds: the configs of that type, or the game's components of that
        // type under the owner (its parts: a window's tabs).
        private static IEnumerable<Object> Items(Type element, object owner)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(element))
            {
                return ConfigList(element);
            }

            return owner is Component c && typeof(Component).IsAssignableFrom(element) && element.Assembly == Game
                ? c.GetComponentsInChildren(element, true).Where(e => e != c)
                : Enumerable.Empty<Object>();
        }

        private static object Blank(Type type, string field, object owner, int depth)
        {
            if (type == typeof(string))
            {
                return "";
            }

            Type element = ElementType(type);
            if (element != null)
            {
                IList list = NewList(element);
                foreach (Object item in Items(element, owner))
                {
                    list.Add(item);
                }

                return type.IsArray ? ToArray(list, element) : list;
            }

            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return type.IsAbstract ? null : Config(type);
            }

            if (typeof(Object).IsAssignableFrom(type))
            {
                return Placeholder(type, field, owner, depth);
            }

            if (IsPlain(type))
            {
                object made;
                try
                {
                    made = Activator.CreateInstance(type, true);
                }
                catch (Exception)
                {
                    made = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                }

                Fill(made, depth + 1);
                return made;
            }

            return null;
        }

        // A reference nothing here needs yet: a game component of that type already under the owner, else a new
        // child object of the owner in its scene (or prefab), or a prefab when the owner is an asset, an installer, or the
        // field names a prefab (a template is a child the game copies). Engine assets (sprites, clips ...) stay null.
        private static Object Placeholder(Type type, string field, object owner, int depth)
        {
            if (type.IsAbstract)
            {
                // What the editor would hold for a field of an abstract type.
                type = typeof(TMPro.TMP_Text).IsAssignableFrom(type) ? typeof(TMPro.TextMeshProUGUI)
                    : typeof(UnityEngine.UI.Graphic).IsAssignableFrom(type) ? typeof(UnityEngine.UI.Image)
                    : typeof(Collider).IsAssignableFrom(type) ? typeof(BoxCollider)
                    : type;
            }

            bool isGameObject = type == typeof(GameObject);
            bool isComponent = typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface;
            if (!isGameObject && !isComponent && type != typeof(Transform) && type != typeof(RectTransform))
            {
                return null;
            }

            if (depth > 2 && type.Assembly == Game)
            {
                return null;
            }

            string lower = field.ToLowerInvariant();
            var ownerComponent = owner as Component;
            bool asPrefab = ownerComponent == null || owner is Zenject.MonoInstaller || lower.Contains("prefab");
            // A game component the owner's own hierarchy (or, in a prefab, the whole prefab) already holds is what the
            // field would point at.
            if (!asPrefab && isComponent && type.Assembly == Game)
            {
                Transform scope = Engine.GetSceneHandle(ownerComponent.gameObject) == 0 ? ownerComponent.transform.root : ownerComponent.transform;
                // Not one another field of the owner already holds (two counters of one type are two objects).
                Component existing = scope.GetComponentsInChildren(type, true)
                    .FirstOrDefault(e => !SerializedFields(owner.GetType()).Any(f => ReferenceEquals(f.GetValue(owner), e)));
                if (existing != null)
                {
                    return existing;
                }
            }

            string name = (field.StartsWith("m_") ? field.Substring(2) : field).TrimStart('_');
            GameObject go;
            if (asPrefab)
            {
                go = Engine.CreatePrefab(name.Length > 0 ? name : field, typeof(RectTransform));
            }
            else
            {
                bool was = Engine.CreatingAssets;
                Engine.CreatingAssets = Engine.GetSceneHandle(ownerComponent.gameObject) == 0;
                // A part of the owner's prefab named as the field is what it points at.
                Transform part = ownerComponent.transform.Find(name.Length > 0 ? name : field);
                go = part != null && s_PartObjects.Contains(part) ? part.gameObject : Obj(name.Length > 0 ? name : field, ownerComponent.transform);
                Engine.CreatingAssets = was;
            }

            if (isGameObject)
            {
                // A prefab field whose prefab holds components the game looks up: Parts under "<owner type>.<field>", the
                // owner's base types too (a letter is a button).
                (string Path, string[] Types)[] held = null;
                if (BaseTypes(owner.GetType()).Any(t => Parts.TryGetValue(t.Name + "." + field, out held)))
                {
                    bool was = Engine.CreatingAssets;
                    Engine.CreatingAssets = Engine.GetSceneHandle(go) == 0;
                    foreach (string typeName in held.SelectMany(h => h.Types))
                    {
                        Type t = T(typeName);
                        Component part = t == null ? null : go.AddComponent(t);
                        Materialize(part);
                        if (part != null && t.Assembly == Game)
                        {
                            Fill(part, depth + 1);
                        }
                    }

                    Engine.CreatingAssets = was;
                }

                return go;
            }

            if (typeof(Transform).IsAssignableFrom(type))
            {
                return go.transform;
            }

            Component had = go.GetComponent(type);
            if (had != null && !SerializedFields(owner.GetType()).Any(f => ReferenceEquals(f.GetValue(owner), had)))
            {
                return had;
            }

            Component c = go.AddComponent(type);
            if (type.Assembly == Game)
            {
                Fill(c, depth + 1);
            }
            else
            {
                Materialize(c);
            }

            return c;
        }

        private static IEnumerable<Type> BaseTypes(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                yield return t;
            }
        }

        // A renderer in the editor holds at least one material (its slot's default).
        private static void Materialize(Component c)
        {
            if (c is Renderer renderer && renderer.sharedMaterials.Length == 0)
            {
                renderer.sharedMaterial = new Material(Shader.Find("HDRP/Lit")) { name = "Lit" };
            }
        }

        public static Object Config(Type type)
        {
            if (s_Configs.TryGetValue(type, out Object known) && known != null)
            {
                return known;
            }

            string path = s_ConfigPaths.TryGetValue(type.Name, out string p) ? p : "Configs/" + type.Name;
            Object config = LoadAs(path, type);
            if (config == null)
            {
                config = ScriptableObject.CreateInstance(type);
                config.name = type.Name;
                BlankConfigs.Add(type.Name);
            }

            s_Configs[type] = config;
            Fill(config);
            return config;
        }

        private static Object LoadAs(string path, Type type)
        {
            MethodInfo load = typeof(Resources).GetMethod("Load", new[] { typeof(string) }).MakeGenericMethod(type);
            return (Object)load.Invoke(null, new object[] { path });
        }

        // Every data file in the folder Configs/<TypeName>/, in name order.
        public static List<Object> ConfigList(Type type)
        {
            var found = new List<Object>();
            string folder = Path.Combine(Resources.Root, "Configs", type.Name);
            if (!Directory.Exists(folder) || type.IsAbstract)
            {
                return found;
            }

            foreach (string file in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                Object config = LoadAs("Configs/" + type.Name + "/" + Path.GetFileNameWithoutExtension(file), type);
                if (config != null)
                {
                    Fill(config);
                    found.Add(config);
                }
            }

            return found;
        }

        private static bool IsPlain(Type type)
        {
            return type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false)
                   && !type.IsGenericTypeDefinition && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type);
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }

            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        private static IList NewList(Type element) => (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));

        private static Array ToArray(IList list, Type element)
        {
            Array array = Array.CreateInstance(element, list.Count);
            list.CopyTo(array, 0);
            return array;
        }

        // Every live object (active or not) in the scenes, roots first.
        public static IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject root in Engine.AllRootObjects)
            {
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                {
                    yield return t.gameObject;
                }
            }
        }

        public static GameObject Find(string name)
        {
            GameObject inactive = null;
            foreach (GameObject go in AllObjects())
            {
                if (go.name == name || go.name == "~" + name)
                {
                    if (go.activeInHierarchy)
                    {
                        return go;
                    }

                    inactive ??= go;
                }
            }

            return inactive;
        }
    }
}
