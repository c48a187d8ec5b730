/*
 * A readonly tagged value. Each factory sets one payload field plus _kind, and the As accessors
 * convert leniently between kinds instead of failing. Parsing of string values uses the invariant
 * culture, so saved text reads the same on any locale.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace GarleRix.Scripting
{
    /// <summary>
    /// A value on a pin. default(SValue) is no value: it reads as false, 0, "" and null.
    /// </summary>
    public readonly struct SValue
    {
        private readonly bool _bool;
        private readonly float _float;
        private readonly int _int;
        /// <summary>
        /// Holds the string for String kind and any reference or boxed value for Object kind.
        /// </summary>
        private readonly object _object;
        private readonly Kind _kind;

        private enum Kind
        {
            /// <summary>
            /// It is listed first, so a zeroed struct has kind None.
            /// </summary>
            None,
            Bool,
            Float,
            Int,
            String,
            Object
        }

        private SValue(Kind kind, bool b = false, float f = 0f, int i = 0, object o = null)
        {
            _kind = kind;
            _bool = b;
            _float = f;
            _int = i;
            _object = o;
        }

        public static SValue Bool(bool value) => new SValue(Kind.Bool, b: value);
        public static SValue Float(float value) => new SValue(Kind.Float, f: value);
        public static SValue Int(int value) => new SValue(Kind.Int, i: value);
        /// <summary>
        /// Enums are kept as their int value only, so the enum type is lost and AsInt gives the
        /// number back.
        /// </summary>
        public static SValue Enum(int value) => new SValue(Kind.Int, i: value);
        /// <summary>
        /// A null string is stored as "", so AsString never sees null for String kind.
        /// </summary>
        public static SValue Str(string value) => new SValue(Kind.String, o: value ?? "");
        public static SValue Obj(object value) => new SValue(Kind.Object, o: value);
        /// <summary>
        /// Stored as Object kind; ToList reads it back.
        /// </summary>
        public static SValue List(IEnumerable values) => new SValue(Kind.Object, o: values);

        /// <summary>
        /// Strings parse with bool.TryParse, so "true" and "True" give true but "1" gives false. A
        /// destroyed Unity object reads as false through Unity's bool conversion.
        /// </summary>
        public bool AsBool => _kind switch
        {
            Kind.Bool => _bool,
            Kind.Float => _float != 0f,
            Kind.Int => _int != 0,
            Kind.String => bool.TryParse((string)_object, out bool b) && b,
            Kind.Object => _object is Object unityObject ? unityObject : _object != null,
            _ => false
        };

        public float AsFloat => _kind switch
        {
            Kind.Float => _float,
            Kind.Int => _int,
            Kind.Bool => _bool ? 1f : 0f,
            Kind.String => float.TryParse((string)_object, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f,
            _ => 0f
        };

        /// <summary>
        /// The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
        /// </summary>
        public int AsInt => _kind switch
        {
            Kind.Int => _int,
            Kind.Float => (int)_float,
            Kind.Bool => _bool ? 1 : 0,
            Kind.String => int.TryParse((string)_object, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0,
            _ => 0
        };

        /// <summary>
        /// Invariant formatting keeps the decimal point, so 0.5f gives "0.5" on every locale.
        /// </summary>
        public string AsString => _kind switch
        {
            Kind.None => "",
            Kind.Bool => _bool ? "true" : "false",
            Kind.Float => _float.ToString(CultureInfo.InvariantCulture),
            Kind.Int => _int.ToString(CultureInfo.InvariantCulture),
            _ => _object?.ToString() ?? ""
        };

        /// <summary>
        /// A Vector3 value, or the position of an object; zero otherwise.
        /// </summary>
        public Vector3 AsVector3
        {
            get
            {
                // A Vector3 can only arrive boxed through Obj.
                if (_object is Vector3 vector)
                    return vector;
                GameObject go = SObjects.GameObjectOf(_object as Object);
                return go != null ? go.transform.position : Vector3.zero;
            }
        }

        /// <summary>
        /// The object as T. A GameObject gives its component of that type, and a component its
        /// GameObject or a sibling component.
        /// </summary>
        public T As<T>() where T : class
        {
            // A destroyed Unity object fails this test and then gets null from GameObjectOf, so
            // the result is null.
            if (_object is T value && (!(_object is Object unityObject) || unityObject))
                return value;
            GameObject go = SObjects.GameObjectOf(_object as Object);
            if (go == null)
                return null;
            if (typeof(T) == typeof(GameObject))
                return go as T;
            // A T that is neither GameObject nor a Component type gives null.
            return typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent(typeof(T)) as T : null;
        }

        /// <summary>
        /// The items of a list value that are T, or null when the value is not a list.
        /// </summary>
        public List<T> ToList<T>()
        {
            // Strings are excluded because they are IEnumerable and would yield characters; items
            // that are not T are skipped.
            if (_object is string || !(_object is IEnumerable items))
                return null;
            return items.OfType<T>().ToList();
        }

        public override string ToString() => AsString;
    }
}
