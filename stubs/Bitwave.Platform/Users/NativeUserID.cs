// Stand-in for the platform layer's network-wide user id (compared by its text).
using System;

namespace Bitwave.Platform
{
    public class NativeUserID : IEquatable<NativeUserID>
    {
        public NativeUserID(string value)
        {
            StringValue = value ?? string.Empty;
        }

        public string StringValue { get; }

        public bool Equals(NativeUserID other)
        {
            return other is not null && other.GetType() == GetType() && StringValue == other.StringValue;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NativeUserID);
        }

        public override int GetHashCode()
        {
            return StringValue.GetHashCode();
        }

        public static bool operator ==(NativeUserID a, NativeUserID b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(NativeUserID a, NativeUserID b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return StringValue;
        }
    }
}
