/*
 * Pools AI objects in two GenericAutoPools, one for TCommon and one for T, and routes each request
 * by type. Derived pools set CreateCommon and Create in their constructors. Initialize, which
 * Zenject calls after injection, then passes those delegates to the pools it creates. Take checks
 * the common type first, so a type that fits both goes to the common pool. The count and Recycle
 * methods add the two pools' figures together.
 */
using System;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class DecisionPool<TCommon, T> : IDecisionPool, IDisposable
        where TCommon : class, IGenericAutoPoolable
        where T : class, IGenericAutoPoolable
    {
        private GenericAutoPool<TCommon> _commonPool;
        
        private GenericAutoPool<T> _pool;
        
        private Type _commonType;
        
        private Type _type;
        
        private Type _commonLongTermType;
        
        private Type _longTermType;
        
        protected Func<Type, TCommon> CreateCommon;
        
        protected Func<Type, T> Create;
        
        [Inject] private DiContainer _container;

        /// <summary>
        /// An [Inject] method runs after the constructor and after field injection, so the
        /// delegates and _container are set by then.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            _commonType = typeof(TCommon);
            
            _type = typeof(T);
            
            // The delegate is passed as an extra constructor argument for the container to hand to
            // the pool.
            _commonPool = _container.Instantiate<GenericAutoPool<TCommon>>(new object[] {CreateCommon});
            
            _pool = _container.Instantiate<GenericAutoPool<T>>(new object[] {Create});
        }
        
        public void Dispose()
        {
            _commonPool.Dispose();
            
            _pool.Dispose();
        }

        public IGenericAutoPoolable Take(Type type)
        {
            if (_commonType.IsAssignableFrom(type))
            {
                return _commonPool.Take(type);
            }
            else if (_type.IsAssignableFrom(type))
            {
                return _pool.Take(type);
            }

            // Thrown for any type assignable to neither TCommon nor T.
            throw new SystemException(type.Name + " was not convertible to either " + _commonType.Name + ", " + _type.Name + ", " + _commonLongTermType?.Name + " or " + _longTermType?.Name);
        }

        public TA Take<TA>() where TA : class, IGenericAutoPoolable
        {
            // The `as` cast returns null if the pool hands back an object that is not a TA.
            return Take(typeof(TA)) as TA;
        }
        
        public int Recycle()
        {
            return RecycleAll();
        }

        private int RecycleAll()
        {
            // This empties both pools' active objects in one call, with the common pool first.
            return _commonPool.RecycleAll() + _pool.RecycleAll();
        }
        
        public int GetTotalCount()
        {
            var total = _commonPool.GetTotalCount() + _pool.GetTotalCount();
            
            return total;
        }

        public int GetActiveCount()
        {
            var count = _commonPool.GetActiveCount() + _pool.GetActiveCount();

            return count;
        }

        public int GetInactiveCount()
        {
            var count = _commonPool.GetInactiveCount() + _pool.GetInactiveCount();

            return count;
        }
    }
}
