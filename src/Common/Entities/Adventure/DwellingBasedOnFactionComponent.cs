/*
 * Dwelling variant of the based-on-faction blueprint. Its data adds dwelling tuning, which the
 * server dwelling component copies into the spawned troop dwelling. The extra fields start at
 * their defaults because the data is made by copying the base template through JSON.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class DwellingBasedOnFactionComponent : BasedOnFactionComponent
	{
		public override IMapEntityComponentOverridableData CreateOverridableData()
		{
			// The base template has none of the dwelling fields, so they keep their initializer
			// values.
			return CopyOverrideableDataFromBase<DwellingBasedOnFactionComponentOverridableData>();
		}
		public override Type ServerComponentType
		{
			get { return typeof(ServerDwellingBasedOnFactionComponent); }
		}

		public override Type ClientComponentType
		{
			// The client reuses the plain based-on-faction component, because the spawning is
			// server-side.
			get { return typeof(ClientBasedOnFactionComponent); }
		}
	}

	[Serializable]
	public class DwellingBasedOnFactionComponentOverridableData : BasedOnFactionComponentOverridableData
	{
		/// <summary>
		/// Copied into the spawned dwelling's IsNeutral flag.
		/// </summary>
		[LevelEditor("LevelEditor/DwellingBasedOnFactionComponentOverridableData/AllowOutOfFactionPurchases")]
		public bool AllowOutOfFactionPurchases;

		[LevelEditor("LevelEditor/DwellingBasedOnFactionComponentOverridableData/SizeStartingMultiplier")]
		public MapEntityMultiplier SizeStartingMultiplier = new MapEntityMultiplier(0, 1, 0.15f);

		[LevelEditor("LevelEditor/DwellingBasedOnFactionComponentOverridableData/SizeIncreaseMultiplier")]
		public MapEntityMultiplier SizeIncreaseMultiplier = new MapEntityMultiplier(0, 1, 0.1f);

		[LevelEditor("LevelEditor/DwellingBasedOnFactionComponentOverridableData/SizeMaxMultiplier")]
		public MapEntityMultiplier SizeMaxMultiplier = new MapEntityMultiplier(0.01f, 3, 1);

		/// <summary>
		/// Applied to the dwelling only when this multiplier's overrideDefaultValue is set.
		/// </summary>
		[LevelEditor("LevelEditor/DwellingBasedOnFactionComponentOverridableData/CostMultiplier")]
		public MapEntityMultiplier CostMultiplier = new MapEntityMultiplier(0.01f, 3, 1.5f);

		[LevelEditor("LevelEditor/DwellingBasedOnFactionComponentOverridableData/HasResearch")]
		public bool HasResearch = true;
	}
}
