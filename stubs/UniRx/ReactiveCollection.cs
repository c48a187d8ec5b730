// Stand-in for UniRx.ReactiveCollection<T> and its interfaces/events (UniRx): a Collection<T> that reports its changes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniRx
{
    public struct CollectionAddEvent<T>
    {
        public CollectionAddEvent(int index, T value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; }
        public T Value { get; }
        public override string ToString() => $"Index:{Index} Value:{Value}";
    }

    public struct CollectionRemoveEvent<T>
    {
        public CollectionRemoveEvent(int index, T value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; }
        public T Value { get; }
        public override string ToString() => $"Index:{Index} Value:{Value}";
    }

    public struct CollectionReplaceEvent<T>
    {
        public CollectionReplaceEvent(int index, T oldValue, T newValue)
        {
            Index = index;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public int Index { get; }
        public T OldValue { get; }
        public T NewValue { get; }
        public override string ToString() => $"Index:{Index} OldValue:{OldValue} NewValue:{NewValue}";
    }

    public interface IReadOnlyReactiveCollection<T> : IEnumerable<T>
    {
        int Count { get; }
        IObservable<CollectionAddEvent<T>> ObserveAdd();
        IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false);
        IObservable<CollectionRemoveEvent<T>> ObserveRemove();
    }

    public interface IReactiveCollection<T> : IList<T>, IReadOnlyReactiveCollection<T>
    {
        new int Count { get; }
    }

    [Serializable]
    public class ReactiveCollection<T> : Collection<T>, IReactiveCollection<T>, IDisposable
    {
        [NonSerialized] private Subject<CollectionAddEvent<T>> _add;
        [NonSerialized] private Subject<CollectionRemoveEvent<T>> _remove;
        [NonSerialized] private Subject<CollectionReplaceEvent<T>> _replace;
        [NonSerialized] private Subject<Unit> _reset;
        [NonSerialized] private Subject<int> _countChanged;
        [NonSerialized] private bool _disposed;

        /// <summary>
        /// Only the empty constructor is given; UniRx can also build one from an
        /// IEnumerable&lt;T&gt; or a List&lt;T&gt;.
        /// </summary>
        public ReactiveCollection()
        {
        }

        protected override void ClearItems()
        {
            int before = Count;
            base.ClearItems();
            _reset?.OnNext(Unit.Default);
            if (before > 0)
                _countChanged?.OnNext(Count);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _add?.OnNext(new CollectionAddEvent<T>(index, item));
            _countChanged?.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            T old = this[index];
            base.RemoveItem(index);
            _remove?.OnNext(new CollectionRemoveEvent<T>(index, old));
            _countChanged?.OnNext(Count);
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            _replace?.OnNext(new CollectionReplaceEvent<T>(index, old, item));
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd() => Observe(ref _add);
        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() => Observe(ref _remove);

        /// <summary>With notifyCurrentCount the current count is pushed first on each subscription.</summary>
        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            var changes = Observe(ref _countChanged);
            if (!notifyCurrentCount || _disposed)
                return changes;
            return new AnonymousObservable<int>(observer =>
            {
                observer.OnNext(Count);
                return changes.Subscribe(observer);
            });
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            Complete(_add);
            Complete(_remove);
            Complete(_replace);
            Complete(_reset);
            Complete(_countChanged);
        }

        private IObservable<TEvent> Observe<TEvent>(ref Subject<TEvent> subject)
        {
            if (_disposed)
                return new AnonymousObservable<TEvent>(observer =>
                {
                    observer.OnCompleted();
                    return Disposable.Empty;
                });
            return subject ??= new Subject<TEvent>();
        }

        private static void Complete<TEvent>(Subject<TEvent> subject)
        {
            if (subject == null)
                return;
            subject.OnCompleted();
            subject.Dispose();
        }
    }
}
