// Stand-in for the DI container's instance source behind each binding.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public interface IProvider
    {
        Type GetInstanceType(InjectContext context);

        /// <summary>
        /// Adds the instances to the buffer. Injection into a newly made instance may be handed
        /// back through injectAction, so a caller can cache the instance before filling it.
        /// </summary>
        void GetAllInstancesWithInjectSplit(InjectContext context, List<TypeValuePair> args, ref Action injectAction, List<object> buffer);
    }
}
