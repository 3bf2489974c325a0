// Stand-in for the DI container's typed extra argument (used by factories, pools and WithArguments).
using System;

namespace Zenject
{
    public class TypeValuePair
    {
        public TypeValuePair(Type type, object value)
        {
            Type = type;
            Value = value;
        }

        public Type Type { get; }

        public object Value { get; }
    }
}
