// Stand-in helper for the DI container: one injection point (constructor/method parameter, field or property).
using System;

namespace Zenject
{
    internal sealed class InjectableInfo
    {
        public Type MemberType;
        public string MemberName;
        public object Identifier;
        public bool Optional;
        public InjectSources Source;
        public bool HasDefaultValue;
        public object DefaultValue;

        /// <summary>Sets a field or property on the target; null for parameters.</summary>
        public Action<object, object> Setter;
    }
}
