/*
 * Identifies a troop kind by faction index, unit index and upgrade type, and carries a stack size
 * alongside. Equals, the == and != operators and the hash all ignore Size, so references to
 * differently sized stacks of one troop kind compare equal and share a hash key.
 * FormerlySerializedAs lets values saved under the old field names load into UnitIndex and Size.
 * RandomTroopReference and TroopReferenceAttribute only hold fields.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common
{
	/// <summary>
	/// Helper struct to identify troops across save / loading
	/// </summary>
	[Serializable]
	public struct TroopReference : IEquatable<TroopReference>
	{
		public int FactionIndex;

		[FormerlySerializedAs("TroopIndex")] public int UnitIndex;

		[FormerlySerializedAs("Amount")] public int Size;
		public TroopUpgradeType UpgradeType;

		public TroopReference(int factionIndex, int unitIndex, int size, TroopUpgradeType upgradeType)
		{
			FactionIndex = factionIndex;
			UnitIndex = unitIndex;
			Size = size;
			UpgradeType = upgradeType;
		}

		public TroopReference(TroopReference troopReference)
		{
			FactionIndex = troopReference.FactionIndex;
			UnitIndex = troopReference.UnitIndex;
			Size = troopReference.Size;
			UpgradeType = troopReference.UpgradeType;
		}

		/// <summary>
		/// Copies the troop kind from the given reference but replaces its Size.
		/// </summary>
		public TroopReference(TroopReference troopReference, int size)
		{
			FactionIndex = troopReference.FactionIndex;
			UnitIndex = troopReference.UnitIndex;
			Size = size;
			UpgradeType = troopReference.UpgradeType;
		}

		/// <summary>
		/// Size is 0 for a reference that names only the troop kind.
		/// </summary>
		public TroopReference(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
		{
			FactionIndex = factionIndex;
			UnitIndex = unitIndex;
			Size = 0;
			UpgradeType = upgradeType;
		}

		public override string ToString()
		{
			return $"TroopReference(f:{FactionIndex}, u:{UnitIndex}, s:{Size}, u:{UpgradeType})";
		}

		public override bool Equals(object obj)
		{
			if (obj is TroopReference)
			{
				TroopReference other = (TroopReference)obj;
				return Equals(other);
			}

			return false;
		}

		public bool Equals(TroopReference other)
		{
			// Size is not compared: faction 1, unit 2 with size 10 equals faction 1, unit 2 with
			// size 30 under the same upgrade.
			return FactionIndex == other.FactionIndex && UnitIndex == other.UnitIndex && UpgradeType == other.UpgradeType;
		}

		public static bool operator ==(TroopReference a, TroopReference b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(TroopReference a, TroopReference b)
		{
			return !a.Equals(b);
		}

		public override int GetHashCode()
		{
			// https://stackoverflow.com/questions/263400/what-is-the-best-algorithm-for-an-overridden-system-object-gethashcode
			unchecked // Overflow is fine, just wrap
			{
				// Combines exactly the fields Equals compares, so equal references hash alike
				// whatever their Size.
				int hash = 17;
				hash = hash * 31 + FactionIndex.GetHashCode();
				hash = hash * 31 + UnitIndex.GetHashCode();
				hash = hash * 31 + UpgradeType.GetHashCode();
				return hash;
			}
		}

		/// <summary>
		/// Faction index 99 or any negative index makes this true, so Empty below also counts as
		/// random.
		/// </summary>
		public bool IsRandom => FactionIndex == 99 || FactionIndex < 0 || UnitIndex < 0;

		/// <summary>
		/// Only the faction index is checked; the unit index plays no part.
		/// </summary>
		public bool IsNone => FactionIndex == 100;

		public static readonly TroopReference Empty = new TroopReference(-1, -1, 0, TroopUpgradeType.Vanilla);

		/// <summary>
		/// A troop of the given size, not upgraded.
		/// </summary>
		public TroopReference(int factionIndex, int unitIndex, int size)
		{
			FactionIndex = factionIndex;
			UnitIndex = unitIndex;
			Size = size;
			UpgradeType = TroopUpgradeType.Vanilla;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TroopReferenceAttribute : Attribute
	{
		/// <summary>
		/// Both flags default to true when the attribute is applied without setting them.
		/// </summary>
		public bool ShowRandom = true;
		public bool ShowSize = true;
	}
	
	[Serializable]
	public struct RandomTroopReference
	{
		public Gamestate.FactionReference faction;
		public Gamestate.TroopTier tier;
		public TroopUpgradeType upgrade;
		public int goldValue;

		public int troopCount;

		public RandomTroopReference(Gamestate.FactionReference faction, Gamestate.TroopTier tier, TroopUpgradeType upgrade, int goldValue, int troopCount)
		{
			this.faction = faction;
			this.tier = tier;
			this.upgrade = upgrade;
			this.goldValue = goldValue;
			this.troopCount = troopCount;
		}
	}
}
