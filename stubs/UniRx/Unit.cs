// Stand-in for UniRx.Unit and UniRx.Pair<T> (UniRx): the empty value and a previous/current pair.
using System;

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static Unit Default => default;

        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
    }

    /// <summary>
    /// Unlike UniRx's Pair, this stub has no == operator or IEquatable; Equals is ValueType's.
    /// </summary>
    [Serializable]
    public struct Pair<T>
    {
        private readonly T _previous;
        private readonly T _current;

        public Pair(T previous, T current)
        {
            _previous = previous;
            _current = current;
        }

        public T Previous => _previous;
        public T Current => _current;

        public override string ToString() => $"({_previous}, {_current})";
    }
}
