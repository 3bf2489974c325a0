// Stand-in for the DI container's placeholder factories: Create(...) builds a value the way the BindFactory statement says, passing the arguments on.
using System.Collections.Generic;

namespace Zenject
{
    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase, IFactory<TValue>
    {
        public virtual TValue Create()
        {
            return (TValue)CreateInternal(new List<TypeValuePair>());
        }
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TValue> : PlaceholderFactoryBase, IFactory<TParam1, TParam2, TParam3, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3)
        {
            return (TValue)CreateInternal(new List<TypeValuePair>
            {
                new TypeValuePair(typeof(TParam1), param1),
                new TypeValuePair(typeof(TParam2), param2),
                new TypeValuePair(typeof(TParam3), param3),
            });
        }
    }
}
