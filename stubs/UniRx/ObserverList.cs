// Stand-in support for UniRx (UniRx): the observer list shared by subjects and reactive properties, and plain observers.
using System;

namespace UniRx
{
    /// <summary>Copy-on-write list of observers, so notifying is safe while observers come and go.</summary>
    internal sealed class ObserverList<T>
    {
        private IObserver<T>[] _observers = Array.Empty<IObserver<T>>();

        public IObserver<T>[] Snapshot => _observers;

        public IDisposable Add(IObserver<T> observer)
        {
            var next = new IObserver<T>[_observers.Length + 1];
            Array.Copy(_observers, next, _observers.Length);
            next[_observers.Length] = observer;
            _observers = next;
            return new Subscription(this, observer);
        }

        public void Remove(IObserver<T> observer)
        {
            int index = Array.IndexOf(_observers, observer);
            if (index < 0)
                return;
            var next = new IObserver<T>[_observers.Length - 1];
            Array.Copy(_observers, 0, next, 0, index);
            Array.Copy(_observers, index + 1, next, index, _observers.Length - index - 1);
            _observers = next;
        }

        public IObserver<T>[] Clear()
        {
            var old = _observers;
            _observers = Array.Empty<IObserver<T>>();
            return old;
        }

        private sealed class Subscription : IDisposable
        {
            private ObserverList<T> _list;
            private IObserver<T> _observer;

            public Subscription(ObserverList<T> list, IObserver<T> observer)
            {
                _list = list;
                _observer = observer;
            }

            public void Dispose()
            {
                _list?.Remove(_observer);
                _list = null;
                _observer = null;
            }
        }
    }

    /// <summary>Observer from delegates; after OnError or OnCompleted it ignores further calls.</summary>
    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        private readonly Action<T> _onNext;
        private readonly Action<Exception> _onError;
        private readonly Action _onCompleted;
        private bool _stopped;

        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            _onNext = onNext;
            _onError = onError;
            _onCompleted = onCompleted;
        }

        public void OnNext(T value)
        {
            if (!_stopped)
                _onNext?.Invoke(value);
        }

        public void OnError(Exception error)
        {
            if (_stopped)
                return;
            _stopped = true;
            if (_onError == null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            _onError(error);
        }

        public void OnCompleted()
        {
            if (_stopped)
                return;
            _stopped = true;
            _onCompleted?.Invoke();
        }
    }

    /// <summary>Observable whose subscription runs a delegate.</summary>
    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> _subscribe;

        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe)
        {
            _subscribe = subscribe;
        }

        public IDisposable Subscribe(IObserver<T> observer) => _subscribe(observer) ?? Disposable.Empty;
    }
}
