// Stand-in for UniRx.CompositeDisposable and UniRx.Disposable (UniRx): disposable groups and helpers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx
{
    public static class Disposable
    {
        public static readonly IDisposable Empty = new EmptyDisposable();

        /// <summary>
        /// A null action is accepted here, and disposing then does nothing; UniRx throws
        /// ArgumentNullException instead.
        /// </summary>
        public static IDisposable Create(Action disposeAction) => new AnonymousDisposable(disposeAction);

        private sealed class EmptyDisposable : IDisposable
        {
            public void Dispose()
            {
            }
        }

        private sealed class AnonymousDisposable : IDisposable
        {
            private Action _dispose;

            public AnonymousDisposable(Action dispose)
            {
                _dispose = dispose;
            }

            public void Dispose()
            {
                var dispose = _dispose;
                _dispose = null;
                dispose?.Invoke();
            }
        }
    }

    /// <summary>A group of disposables disposed together; items added after Dispose are disposed at once.</summary>
    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        /// <summary>
        /// UniRx exposes this flag as IsDisposed; this stub keeps it private.
        /// </summary>
        private bool _disposed;

        public CompositeDisposable()
        {
        }

        public CompositeDisposable(params IDisposable[] disposables)
        {
            foreach (var disposable in disposables)
                Add(disposable);
        }

        public int Count => _disposables.Count;
        public bool IsReadOnly => false;

        public void Add(IDisposable item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (_disposed)
            {
                item.Dispose();
                return;
            }
            _disposables.Add(item);
        }

        public bool Remove(IDisposable item)
        {
            if (item == null || _disposed || !_disposables.Remove(item))
                return false;
            item.Dispose();
            return true;
        }

        /// <summary>Disposes the items held now; the group stays usable.</summary>
        public void Clear()
        {
            var items = _disposables.ToArray();
            _disposables.Clear();
            foreach (var d in items)
                d.Dispose();
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            Clear();
        }

        public bool Contains(IDisposable item) => _disposables.Contains(item);
        public void CopyTo(IDisposable[] array, int arrayIndex) => _disposables.CopyTo(array, arrayIndex);
        public IEnumerator<IDisposable> GetEnumerator() => new List<IDisposable>(_disposables).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
