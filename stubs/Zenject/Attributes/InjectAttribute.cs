// Stand-in for the DI container's [Inject] marker (constructors, fields, properties, methods, parameters).
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Field
        | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public class InjectAttribute : InjectAttributeBase
    {
    }
}
