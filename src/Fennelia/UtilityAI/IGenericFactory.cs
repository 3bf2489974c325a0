using System;
using System.Collections.Generic;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// Creates AI objects of a given concrete type through the container, so they get their
    /// injections.
    /// </summary>
    public interface IGenericFactory<T>
    {
        TConcrete Create<TConcrete>(IEnumerable<object> extraArgs = null) where TConcrete : T;

        T Create(Type concreteType, IEnumerable<object> extraArgs = null);
    }
}
