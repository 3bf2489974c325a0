// Stand-in helper for the DI container: one registered provider with its condition and laziness.
using System;

namespace Zenject
{
    internal sealed class ProviderInfo
    {
        public ProviderInfo(BindingId bindingId, IProvider provider, Func<InjectContext, bool> condition, bool nonLazy)
        {
            BindingId = bindingId;
            Provider = provider;
            Condition = condition;
            NonLazy = nonLazy;
        }

        public BindingId BindingId { get; }

        public IProvider Provider { get; }

        public Func<InjectContext, bool> Condition { get; }

        public bool NonLazy { get; }
    }
}
