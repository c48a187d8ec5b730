using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GarleRix.Scripting
{
    /// <summary>
    /// Writes a node's state as a list of strings; objects are written by id, so they are found
    /// again after a load.
    /// </summary>
    public sealed class SStateWriter
    {
        private readonly SObjectIds _ids;

        internal readonly List<string> Values = new List<string>();

        internal SStateWriter(SObjectIds ids)
        {
            _ids = ids;
        }

        public void Bool(bool value) => Values.Add(value ? "1" : "0");

        public void String(string value) => Values.Add(value ?? "");

        public void Objects<T>(IEnumerable<T> objects) where T : Object
        {
            List<T> list = objects?.ToList() ?? new List<T>();
            Values.Add(list.Count.ToString());
            foreach (T obj in list)
                Values.Add(_ids.GetId(obj));
        }
    }

    /// <summary>
    /// Reads what SStateWriter wrote, in the same order. Reading past the end gives defaults.
    /// </summary>
    public sealed class SStateReader
    {
        private readonly SObjectIds _ids;
        private readonly List<string> _values;
        private int _next;

        internal SStateReader(SObjectIds ids, List<string> values)
        {
            _ids = ids;
            _values = values;
        }

        public bool Bool() => Next() == "1";

        public string String() => Next() ?? "";

        /// <summary>
        /// Objects that are gone come back as null entries, so the list keeps its length.
        /// </summary>
        public List<T> Objects<T>() where T : Object
        {
            int.TryParse(Next(), out int count);
            var list = new List<T>();
            for (int i = 0; i < count; i++)
                list.Add(_ids.Resolve(Next()) as T);
            return list;
        }

        private string Next() => _next < _values.Count ? _values[_next++] : null;
    }
}
