using System;
using System.Collections.Generic;
using Zenject;

namespace Fennelia.UtilityAI.Blackboard
{
    /// <summary>
    /// Creates objects of any concrete type through the container and hands them out as TObject.
    /// TKey is the type the factory is bound for. An object that is not a TObject gives null.
    /// </summary>
    public class GenericFactory<TKey, TObject> : PlaceholderFactory<TKey>, IGenericFactory<TObject>
    {
        [Inject] private DiContainer _container;

        public virtual TObject Create<T>(IEnumerable<object> extraArgs = null)
        {
            return Instantiate(typeof(T), extraArgs);
        }

        TConcrete IGenericFactory<TObject>.Create<TConcrete>(IEnumerable<object> extraArgs) => (TConcrete)(object)Create<TConcrete>(extraArgs);

        public virtual TObject Create(Type concreteType, IEnumerable<object> extraArgs = null)
        {
            return Instantiate(concreteType, extraArgs);
        }

        private TObject Instantiate(Type concreteType, IEnumerable<object> extraArgs)
        {
            var created = extraArgs != null
                ? _container.Instantiate(concreteType, extraArgs)
                : _container.Instantiate(concreteType);

            return created is TObject typed ? typed : default;
        }
    }
}
