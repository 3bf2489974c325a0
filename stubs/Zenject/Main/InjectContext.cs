// Stand-in for the DI container's request description: what is asked for, by whom, and where to look.
using System;

namespace Zenject
{
    public class InjectContext
    {
        public InjectContext()
        {
        }

        public InjectContext(DiContainer container, Type memberType, object identifier = null, bool optional = false)
        {
            Container = container;
            MemberType = memberType;
            Identifier = identifier;
            Optional = optional;
        }

        public DiContainer Container { get; set; }

        /// <summary>The type being asked for.</summary>
        public Type MemberType { get; set; }

        public object Identifier { get; set; }

        public bool Optional { get; set; }

        public InjectSources SourceType { get; set; }

        /// <summary>The type that receives the value, or null for a direct Resolve call.</summary>
        public Type ObjectType { get; set; }

        public object ObjectInstance { get; set; }

        public string MemberName { get; set; }

        public InjectContext ParentContext { get; set; }
    }
}
