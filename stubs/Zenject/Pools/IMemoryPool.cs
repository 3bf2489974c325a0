// Stand-in for the DI container's memory pool contracts: counts, resizing, Spawn and Despawn.
using System;

namespace Zenject
{
    public interface IMemoryPool
    {
        int NumTotal { get; }

        int NumActive { get; }

        int NumInactive { get; }

        Type ItemType { get; }

        void Resize(int desiredPoolSize);

        void Clear();

        void ExpandBy(int numToAdd);

        void ShrinkBy(int numToRemove);

        void Despawn(object item);
    }

    public interface IDespawnableMemoryPool<TValue> : IMemoryPool
    {
        void Despawn(TValue item);
    }

    public interface IMemoryPool<TValue> : IDespawnableMemoryPool<TValue>
    {
        TValue Spawn();
    }

    internal interface IMemoryPoolSetup
    {
        void Setup(DiContainer container, Type itemType, IProvider itemProvider, int initialSize);
    }
}
