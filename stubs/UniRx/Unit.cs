// Stand-in for UniRx.Unit and UniRx.Pair<T> (UniRx): the empty value and a previous/current pair.
using System;
using System.Collections.Generic;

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
        public static bool operator ==(Unit first, Unit second) => true;
        public static bool operator !=(Unit first, Unit second) => false;
    }

    [Serializable]
    public struct Pair<T> : IEquatable<Pair<T>>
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

        public bool Equals(Pair<T> other)
        {
            var comparer = EqualityComparer<T>.Default;
            return comparer.Equals(_previous, other._previous) && comparer.Equals(_current, other._current);
        }

        public override bool Equals(object obj) => obj is Pair<T> other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(_previous, _current);
        public override string ToString() => $"({_previous}, {_current})";
    }
}
