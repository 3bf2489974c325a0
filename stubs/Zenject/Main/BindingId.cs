// Stand-in for the DI container's binding key: a contract type plus an optional identifier.
using System;

namespace Zenject
{
    public readonly struct BindingId : IEquatable<BindingId>
    {
        public BindingId(Type type, object identifier)
        {
            Type = type;
            Identifier = identifier;
        }

        public Type Type { get; }

        public object Identifier { get; }

        public bool Equals(BindingId other)
        {
            return Type == other.Type && Equals(Identifier, other.Identifier);
        }

        public override bool Equals(object obj)
        {
            return obj is BindingId other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Type, Identifier);
        }

        public override string ToString()
        {
            return Identifier == null ? TypeNames.Pretty(Type) : $"{TypeNames.Pretty(Type)} (id '{Identifier}')";
        }
    }
}
