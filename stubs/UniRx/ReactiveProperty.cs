// Stand-in for UniRx.ReactiveProperty<T> and its interfaces (UniRx): a value that notifies its subscribers on change.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// UniRx's read-only property also declares HasValue; this stub leaves it out.
    /// </summary>
    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
    }

    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        new T Value { get; set; }
    }

    /// <summary>
    /// Subscribing pushes the current value first. Setting an equal value (EqualityComparer&lt;T&gt;.Default)
    /// notifies nobody. The value is serialized as the field "value", as Unity does.
    /// </summary>
    [Serializable]
    public class ReactiveProperty<T> : IReactiveProperty<T>, IDisposable
    {
        [SerializeField]
        private T value;

        [NonSerialized]
        private ObserverList<T> _observers;

        [NonSerialized]
        private bool _disposed;

        public ReactiveProperty() : this(default(T))
        {
        }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                    return;
                SetValueAndForceNotify(value);
            }
        }

        public void SetValueAndForceNotify(T value)
        {
            this.value = value;
            if (_disposed || _observers == null)
                return;
            foreach (var observer in _observers.Snapshot)
                observer.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observer == null)
                throw new ArgumentNullException(nameof(observer));
            if (_disposed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }
            observer.OnNext(value);
            return (_observers ??= new ObserverList<T>()).Add(observer);
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (_observers == null)
                return;
            foreach (var observer in _observers.Clear())
                observer.OnCompleted();
        }

        public override string ToString() => value == null ? "(null)" : value.ToString();
    }
}
