// Stand-in for the platform layer's id of a user signed in on this machine.
using System;

namespace Bitwave.Platform
{
    public sealed class LocalUserID : IEquatable<LocalUserID>
    {
        public LocalUserID(string value)
        {
            StringValue = value ?? string.Empty;
        }

        public string StringValue { get; }

        public bool Equals(LocalUserID other)
        {
            return other is not null && StringValue == other.StringValue;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LocalUserID);
        }

        public override int GetHashCode()
        {
            return StringValue.GetHashCode();
        }

        public static bool operator ==(LocalUserID a, LocalUserID b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(LocalUserID a, LocalUserID b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return StringValue;
        }
    }
}
