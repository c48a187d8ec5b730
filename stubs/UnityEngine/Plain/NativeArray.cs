// Stand-in for Unity.Collections (Unity engine): NativeArray<T> backed by a managed array; allocators only named.
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] _items;

        /// <summary>
        /// allocator is neither checked nor used. Unity rejects Invalid and None and frees Temp
        /// memory on its own; neither happens here.
        /// </summary>
        public NativeArray(int length, Allocator allocator)
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException(nameof(length));
            _items = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            if (array == null)
                throw new ArgumentNullException(nameof(array));
            _items = (T[])array.Clone();
        }

        public bool IsCreated => _items != null;
        public int Length => _items?.Length ?? 0;

        public T this[int index]
        {
            get => Items[index];
            set => Items[index] = value;
        }

        private T[] Items => _items ?? throw new InvalidOperationException("The NativeArray has been deallocated.");

        public void Dispose()
        {
            if (_items == null)
                throw new InvalidOperationException("The NativeArray has been deallocated.");
            _items = null;
        }

        public T[] ToArray() => (T[])Items.Clone();
    }
}
