// Stand-in for the mod service's user id (compared by value).
namespace Bitwave.Platform.ModIO
{
    public readonly struct ModIOUserID : System.IEquatable<ModIOUserID>
    {
        public long Value { get; }

        public bool Equals(ModIOUserID other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is ModIOUserID other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
