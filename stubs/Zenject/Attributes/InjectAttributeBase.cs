// Stand-in for the DI container's injection markers: shared data of [Inject] and [InjectOptional].
using System;

namespace Zenject
{
    public abstract class InjectAttributeBase : Attribute
    {
        public object Id { get; set; }

        public bool Optional { get; set; }

        public InjectSources Source { get; set; }
    }
}
