// Stand-in for the DI container's FromSubContainerResolve() step: says how the child container is filled.
using System;

namespace Zenject
{
    public class SubContainerBinder
    {
        private readonly ConcreteBinder _parent;

        internal SubContainerBinder(ConcreteBinder parent)
        {
            _parent = parent;
        }

        public ConcreteBinder ByMethod(Action<DiContainer> installMethod)
        {
            _parent.Info.From = FromKinds.SubContainerMethod;
            _parent.Info.SubContainerInstall = installMethod;
            return _parent;
        }
    }
}
