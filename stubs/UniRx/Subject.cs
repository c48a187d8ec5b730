// Stand-in for UniRx.Subject<T> (UniRx): a hot observable pushed by hand.
using System;

namespace UniRx
{
    /// <summary>
    /// UniRx's Subject takes a lock around subscribe, error and completion; this stub takes none.
    /// </summary>
    public sealed class Subject<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        private readonly ObserverList<T> _observers = new ObserverList<T>();
        private bool _stopped;
        private bool _disposed;
        private Exception _error;

        public void OnNext(T value)
        {
            ThrowIfDisposed();
            if (_stopped)
                return;
            foreach (var observer in _observers.Snapshot)
                observer.OnNext(value);
        }

        public void OnError(Exception error)
        {
            if (error == null)
                throw new ArgumentNullException(nameof(error));
            ThrowIfDisposed();
            if (_stopped)
                return;
            _stopped = true;
            _error = error;
            foreach (var observer in _observers.Clear())
                observer.OnError(error);
        }

        public void OnCompleted()
        {
            ThrowIfDisposed();
            if (_stopped)
                return;
            _stopped = true;
            foreach (var observer in _observers.Clear())
                observer.OnCompleted();
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observer == null)
                throw new ArgumentNullException(nameof(observer));
            ThrowIfDisposed();
            if (_stopped)
            {
                if (_error != null)
                    observer.OnError(_error);
                else
                    observer.OnCompleted();
                return Disposable.Empty;
            }
            return _observers.Add(observer);
        }

        public void Dispose()
        {
            _disposed = true;
            _observers.Clear();
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(Subject<T>));
        }
    }
}
