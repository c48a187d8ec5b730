using System;
using System.Collections.Generic;

namespace GarleRix.Scripting
{
    /// <summary>
    /// A parameter of a bound member: its pin name, type, default value and pin hint.
    /// </summary>
    public sealed class SParam
    {
        public string Name;
        public Type Type;
        public SValue Default;
        public string Hint;
    }

    /// <summary>
    /// Handed to an event binding: the event writes its arguments into Payload, one slot per
    /// SParam in order, then calls Raise.
    /// </summary>
    public sealed class SEventSink
    {
        public SValue[] Payload;
        public Action Raise;
    }

    public enum SBindingKind
    {
        Method,
        Event,
        Get
    }

    /// <summary>
    /// One member of the game that level scripts can call, listen to or read.
    /// </summary>
    public sealed class SBinding
    {
        public string Id;
        public SBindingKind Kind;
        public Type TargetType;
        public string Member;
        public string DisplayName;
        public string Category;
        public string Description;
        public int Flags;
        public SParam[] Parameters;
        public Type ValueType;
        /// <summary>
        /// Methods and getters: (target, arguments) to the result, default when there is none.
        /// </summary>
        public Func<object, SValue[], SValue> Invoke;
        /// <summary>
        /// Events: adds a listener that fills the sink and raises it, and returns its removal.
        /// </summary>
        public Func<object, SEventSink, Action> Subscribe;
    }

    /// <summary>
    /// The registry of bound members, filled at start-up by the generated catalog.
    /// </summary>
    public static class SBindings
    {
        public static readonly SParam[] NoParams = new SParam[0];

        private static readonly Dictionary<string, SBinding> _bindings = new Dictionary<string, SBinding>();

        /// <summary>
        /// The hash of the catalog that registered the bindings.
        /// </summary>
        public static string GeneratedHash { get; private set; }

        public static void SetGeneratedHash(string hash)
        {
            GeneratedHash = hash;
        }

        public static SParam P(string name, Type type, SValue defaultValue = default)
        {
            return new SParam { Name = name, Type = type, Default = defaultValue };
        }

        public static SParam WithHint(SParam param, string hint)
        {
            param.Hint = hint;
            return param;
        }

        public static void Method(string id, Type targetType, string member, string displayName, string category,
            string description, int flags, SParam[] parameters, Type returnType, Func<object, SValue[], SValue> invoke)
        {
            Add(new SBinding
            {
                Id = id, Kind = SBindingKind.Method, TargetType = targetType, Member = member, DisplayName = displayName,
                Category = category, Description = description, Flags = flags, Parameters = parameters,
                ValueType = returnType, Invoke = invoke
            });
        }

        public static void Event(string id, Type targetType, string member, string displayName, string category,
            string description, int flags, SParam[] parameters, Func<object, SEventSink, Action> subscribe)
        {
            Add(new SBinding
            {
                Id = id, Kind = SBindingKind.Event, TargetType = targetType, Member = member, DisplayName = displayName,
                Category = category, Description = description, Flags = flags, Parameters = parameters,
                Subscribe = subscribe
            });
        }

        public static void Get(string id, Type targetType, string member, string displayName, string category,
            string description, int flags, Type valueType, Func<object, SValue[], SValue> get)
        {
            Add(new SBinding
            {
                Id = id, Kind = SBindingKind.Get, TargetType = targetType, Member = member, DisplayName = displayName,
                Category = category, Description = description, Flags = flags, Parameters = NoParams,
                ValueType = valueType, Invoke = get
            });
        }

        public static bool TryGet(string id, out SBinding binding)
        {
            return _bindings.TryGetValue(id, out binding);
        }

        private static void Add(SBinding binding)
        {
            // A second registration of an id replaces the first.
            _bindings[binding.Id] = binding;
        }
    }
}
