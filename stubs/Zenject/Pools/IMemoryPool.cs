// Stand-in for the DI container's memory pool contracts.
using System;

namespace Zenject
{
    public interface IMemoryPool
    {
    }

    /// <summary>
    /// Zenject declares Despawn(TValue) here; this stub declares nothing.
    /// </summary>
    public interface IDespawnableMemoryPool<TValue> : IMemoryPool
    {
    }

    public interface IMemoryPool<TValue> : IDespawnableMemoryPool<TValue>
    {
    }

    internal interface IMemoryPoolSetup
    {
        void Setup(DiContainer container, Type itemType, IProvider itemProvider, int initialSize);
    }
}
