// Stand-in for Zenject.TypeAnalyzer: reflects (and caches) which constructor, fields, properties and methods of a type take injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    /// <summary>
    /// Finds by reflection which members of a type take injection and caches the result per type
    /// under a lock. Fields, and properties with a setter, count when marked [Inject] or
    /// [InjectOptional]; [Inject] methods are gathered from the base class down. A non-abstract
    /// type gets a constructor: one marked [Inject], else its only public one, else the public one
    /// (or, with none public, any one) with the most parameters.
    /// </summary>
    public class InjectTypeInfo
    {
        internal readonly List<InjectMemberInfo> Members = new List<InjectMemberInfo>();
        internal readonly List<MethodInfo> Methods = new List<MethodInfo>();
        internal ConstructorInfo Constructor;
    }

    internal sealed class InjectMemberInfo
    {
        public FieldInfo Field;
        public PropertyInfo Property;
        public bool Optional;
        public Type MemberType => Field != null ? Field.FieldType : Property.PropertyType;
        public string Name => Field != null ? Field.Name : Property.Name;
        public void SetValue(object target, object value)
        {
            if (Field != null) Field.SetValue(target, value);
            else Property.SetValue(target, value);
        }
    }

    public static class TypeAnalyzer
    {
        private const BindingFlags Declared =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, InjectTypeInfo> _cache = new Dictionary<Type, InjectTypeInfo>();

        public static InjectTypeInfo GetInfo(Type type)
        {
            lock (_cache)
            {
                if (!_cache.TryGetValue(type, out InjectTypeInfo info))
                {
                    info = Analyze(type);
                    _cache[type] = info;
                }
                return info;
            }
        }

        internal static bool IsInjectable(ICustomAttributeProvider member) =>
            member.IsDefined(typeof(InjectAttribute), true) || member.IsDefined(typeof(InjectOptionalAttribute), true);

        internal static bool IsOptional(ICustomAttributeProvider member) =>
            member.IsDefined(typeof(InjectOptionalAttribute), true)
            || member.GetCustomAttributes(typeof(InjectAttribute), true).Cast<InjectAttribute>().Any(a => a.Optional);

        private static InjectTypeInfo Analyze(Type type)
        {
            var info = new InjectTypeInfo();
            var hierarchy = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType) hierarchy.Insert(0, t);

            // Base classes first; an overridden [Inject] method is called once, through its base definition.
            var seenMethods = new HashSet<MethodInfo>();
            foreach (Type t in hierarchy)
            {
                foreach (FieldInfo field in t.GetFields(Declared))
                {
                    if (IsInjectable(field))
                        info.Members.Add(new InjectMemberInfo { Field = field, Optional = IsOptional(field) });
                }
                foreach (PropertyInfo property in t.GetProperties(Declared))
                {
                    if (IsInjectable(property) && property.GetSetMethod(true) != null)
                        info.Members.Add(new InjectMemberInfo { Property = property, Optional = IsOptional(property) });
                }
                foreach (MethodInfo method in t.GetMethods(Declared))
                {
                    if (method.IsDefined(typeof(InjectAttribute), true) && seenMethods.Add(method.GetBaseDefinition()))
                        info.Methods.Add(method);
                }
            }

            if (!type.IsAbstract)
            {
                ConstructorInfo[] ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                ConstructorInfo[] publicCtors = ctors.Where(c => c.IsPublic).ToArray();
                info.Constructor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), false))
                    ?? (publicCtors.Length == 1 ? publicCtors[0] : null)
                    ?? (publicCtors.Length > 0 ? publicCtors : ctors).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            }
            return info;
        }
    }
}
