// Stand-in for the DI container's [InjectOptional] marker: like [Inject], but a missing binding leaves the default.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property
        | AttributeTargets.Parameter, AllowMultiple = false)]
    public class InjectOptionalAttribute : InjectAttributeBase
    {
        public InjectOptionalAttribute()
        {
            Optional = true;
        }
    }
}
