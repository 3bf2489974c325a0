/*
 * Identifies a random event by its unique name, with value equality so two separate instances
 * holding the same name compare equal.
 */
using System;

namespace SongsOfConquest.Common.Adventure
{
    [Serializable]
    public class RandomEventReference : IEquatable<RandomEventReference>
    {
        public string UniqueName;

        public static bool operator ==(RandomEventReference lhs, RandomEventReference rhs)
        {
            // Two null references are equal and a null left side never equals a non-null right
            // side, so the operators never dereference null.
            if (lhs is null)
                return rhs is null;

            return lhs.Equals(rhs);
        }
        public static bool operator !=(RandomEventReference lhs, RandomEventReference rhs)
        {
            return !(lhs == rhs);
        }
        public bool Equals(RandomEventReference other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Plain string equality, which is ordinal and case-sensitive, and treats two null
            // names as equal.
            return UniqueName == other.UniqueName;
        }
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Requires the exact same runtime type, so an object of a derived type never matches
            // through this overload.
            if (obj.GetType() != GetType())
                return false;

            return Equals((RandomEventReference)obj);
        }
        public override int GetHashCode()
        {
            // A null name hashes to 0, which keeps the hash consistent with Equals treating two
            // null names as equal.
            if (UniqueName == null)
                return 0;

            return UniqueName.GetHashCode();
        }
    }
}
