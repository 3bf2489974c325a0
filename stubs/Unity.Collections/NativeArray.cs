// Stand-in for the game engine's Unity.Collections NativeArray<T>: a fixed-length buffer over a managed array; copies share the buffer.
using System;

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] _buffer;

        public NativeArray(int length, Allocator allocator)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            }

            _buffer = new T[length];
        }

        public int Length => _buffer?.Length ?? 0;

        public bool IsCreated => _buffer != null;

        public T this[int index]
        {
            get => Buffer[index];
            set => Buffer[index] = value;
        }

        private T[] Buffer => _buffer ?? throw new ObjectDisposedException(nameof(NativeArray<T>), "The NativeArray has been disposed or was never allocated");

        /// <summary>
        /// Hands the shared buffer to engine calls that take a managed array (texture uploads):
        /// the engine stand-in cannot name this type, since this project builds on top of it.
        /// </summary>
        public static implicit operator T[](NativeArray<T> array) => array.Buffer;

        /// <summary>Releases the buffer held by this copy; disposing twice does nothing.</summary>
        public void Dispose()
        {
            _buffer = null;
        }
    }
}
