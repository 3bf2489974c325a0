/*
 * Identifies a door by its kind plus the id of the entity it comes from, as an immutable value
 * that is compared and hashed on both parts. Each factory casts the commander's or map entity's id
 * to uint, and Invalid pairs DoorType.None with hash 0.
 */
using System;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Regions
{
	public readonly struct Door : IEquatable<Door>
	{
		public static readonly Door Invalid = new(DoorType.None, InvalidHash);
		public const uint InvalidHash = 0;

		public readonly uint Hash;
		public readonly DoorType DoorType;

		public Door(DoorType doorType = DoorType.None, uint hash = InvalidHash)
		{
			DoorType = doorType;
			Hash = hash;
		}

		public static Door FromHostile(ICommanderState commander)
		{
			return new Door(DoorType.Hostile, (uint)commander.Id);
		}

		public static Door FromGate(IMapEntity gate)
		{
			return new Door(DoorType.Gate, (uint)gate.Id);
		}

		public static Door FromBlocking(IMapEntity blocker)
		{
			return new Door(DoorType.Blocker, (uint)blocker.Id);
		}

		public static Door FromPortal(IMapEntity portal)
		{
			return new Door(DoorType.Portal, (uint)portal.Id);
		}

		public static Door FromTownWallGate( IMapEntity townWallGate )
		{
			return new Door( DoorType.TownWallGate, (uint)townWallGate.Id );
		}

		public override bool Equals(object obj)
		{
			return obj is Door other && Equals(other);
		}

		public bool Equals(Door other)
		{
			// Both parts must match, so a gate and a blocker built from the same entity id remain
			// different doors.
			return Hash == other.Hash && DoorType == other.DoorType;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Hash, (int)DoorType);
		}

		public bool CanBeRegionDoor()
		{
			// Portal and None give false and the other listed kinds give true; any unlisted
			// DoorType value throws.
			return DoorType switch
			{
				DoorType.None => false,
				DoorType.Hostile => true,
				DoorType.Gate => true,
				DoorType.Blocker => true,
				DoorType.Portal => false,
				DoorType.TownWallGate => true,
				_ => throw new ArgumentOutOfRangeException()
			};
		}
	}
}
