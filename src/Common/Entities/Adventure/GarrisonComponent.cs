/*
 * Blueprint that defines a garrison as a list of entries. It turns them into three parallel arrays
 * of troops, maximum sizes and growth rates, which CommonGarrisonComponent reads by the same
 * index.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Entities.Adventure
{
	[Serializable]
	public struct GarrisonEntry
	{
		/// <summary>
		/// Gives both the troop type and, through its size, the stack's maximum.
		/// </summary>
		[SerializeField] public TroopReference MaxGarrison;
		[SerializeField] public int GrowthRate;
		[SerializeField] public int InitialAmount;

		public int GetMaxStackSize()
		{
			return MaxGarrison.Size;
		}
	}
	public class GarrisonComponent : AbstractMapEntityComponentBlueprint
	{
		[FormerlySerializedAs("_garrisonEntries")] [SerializeField] public GarrisonEntry[] GarrisonEntries = Array.Empty<GarrisonEntry>();

		public override int Priority
		{
			get { return 0; }
		}

		public override IMapEntityComponentOverridableData CreateOverridableData()
		{
			return new GarrisonComponentOverridableData()
			{
				Garrison = GarrisonEntries.Select(g => new TroopReference(g.MaxGarrison, g.InitialAmount)).ToArray(),
				MaxSizes = GarrisonEntries.Select(g => g.MaxGarrison.Size).ToArray(),
				GrowthRates = GarrisonEntries.Select(g => g.GrowthRate).ToArray(),
			};
		}

		public override Type ServerComponentType
		{
			get { return typeof(ServerGarrisonComponent); }
		}

		public override Type ClientComponentType
		{
			get { return typeof(ClientGarrisonComponent); }
		}
	}

	[Serializable]
	public class GarrisonComponentOverridableData : IMapEntityComponentOverridableData
	{
		public TroopReference[] Garrison;
		public int[] MaxSizes;
		public int[] GrowthRates;
	}
}
