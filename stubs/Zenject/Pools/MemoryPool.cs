// Stand-in for the DI container's memory pools: Spawn(args...) takes or makes an item, marks it spawned, then Reinitialize(args..., item) fills it.

namespace Zenject
{
    public class MemoryPool<TValue> : MemoryPoolBase<TValue>, IMemoryPool<TValue>
    {
        /// <summary>
        /// Zenject's Spawn also calls a Reinitialize(item) hook, which this stub's pool lacks.
        /// </summary>
        public TValue Spawn()
        {
            return GetInternal();
        }
    }

    public class MemoryPool<TParam1, TValue> : MemoryPoolBase<TValue>
    {
        public TValue Spawn(TParam1 param1)
        {
            var item = GetInternal();
            Reinitialize(param1, item);
            return item;
        }

        protected virtual void Reinitialize(TParam1 param1, TValue item)
        {
        }
    }

    /// <summary>
    /// Zenject's three-parameter pool also has Spawn(param1, param2, param3); this stub has none.
    /// </summary>
    public class MemoryPool<TParam1, TParam2, TParam3, TValue> : MemoryPoolBase<TValue>
    {
        protected virtual void Reinitialize(TParam1 param1, TParam2 param2, TParam3 param3, TValue item)
        {
        }
    }

    public class MemoryPool<TParam1, TParam2, TParam3, TParam4, TValue> : MemoryPoolBase<TValue>
    {
        public TValue Spawn(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4)
        {
            var item = GetInternal();
            Reinitialize(param1, param2, param3, param4, item);
            return item;
        }

        protected virtual void Reinitialize(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4, TValue item)
        {
        }
    }

    public class MemoryPool<TParam1, TParam2, TParam3, TParam4, TParam5, TValue> : MemoryPoolBase<TValue>
    {
        public TValue Spawn(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4, TParam5 param5)
        {
            var item = GetInternal();
            Reinitialize(param1, param2, param3, param4, param5, item);
            return item;
        }

        protected virtual void Reinitialize(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4, TParam5 param5, TValue item)
        {
        }
    }
}
