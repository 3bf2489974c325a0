/*
 * Wraps one uint hash as an edge key that is compared and hashed by that value alone, with 0 as
 * Invalid; Region decodes the hash through RegionUtilities.ExtractEdgeData.
 */
using System;

namespace SongsOfConquest.Regions
{
	public readonly struct Edge : IEquatable<Edge>
	{
		public static readonly Edge Invalid = new(InvalidHash);
		public const uint InvalidHash = 0;

		public readonly uint Hash;

		public Edge(uint hash = InvalidHash)
		{
			Hash = hash;
		}

		public override bool Equals(object obj)
		{
			return obj is Edge other && Equals(other);
		}

		public bool Equals(Edge other)
		{
			return Hash == other.Hash;
		}

		public override int GetHashCode()
		{
			return (int)Hash;
		}
	}
}
