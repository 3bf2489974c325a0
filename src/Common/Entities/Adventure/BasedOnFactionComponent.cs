/*
 * Editor blueprint for faction-dependent map entities. It creates the per-instance overridable
 * data from its serialized template and names the server and client component types. The data maps
 * a faction index to one of four blueprint ids, which the server component uses to pick what to
 * spawn.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using System;
using UnityEngine;
using Zenject;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class BasedOnFactionComponent : AbstractMapEntityComponentBlueprint
	{
		[SerializeField] private BasedOnFactionComponentOverridableData _overridableData;

		public override IMapEntityComponentOverridableData CreateOverridableData()
		{
			return InternalCreateOverridableData();
		}

		/// <summary>
		/// The spawned id starts at -1, so the server component spawns on its first Initialize.
		/// </summary>
		private IMapEntityComponentOverridableData InternalCreateOverridableData()
		{
			return new BasedOnFactionComponentOverridableData()
			{
				StartingTeam = _overridableData.StartingTeam,
				IsCurrentlyOwned = _overridableData.IsCurrentlyOwned,
				StartingLevel = _overridableData.StartingLevel,
				AllowChangesDuringGamePlay = _overridableData.AllowChangesDuringGamePlay,
				Arleon = _overridableData.Arleon,
				Loth = _overridableData.Loth,
				Barya = _overridableData.Barya,
				Rana = _overridableData.Rana,
				CurrentlySpawnedMapEntityId = -1,
			};
		}

		/// <summary>
		/// Round-trips the base data through Unity's JsonUtility to get an instance of a subclass.
		/// Fields only the subclass has are absent from the JSON and keep their field initializer
		/// values.
		/// </summary>
		protected T CopyOverrideableDataFromBase<T>() where T : BasedOnFactionComponentOverridableData
		{
			var json = JsonUtility.ToJson(InternalCreateOverridableData());
			return JsonUtility.FromJson<T>(json);
		}

		public override Type ServerComponentType
		{
			get { return typeof(ServerBasedOnFactionComponent); }
		}

		public override Type ClientComponentType
		{
			get { return typeof(ClientBasedOnFactionComponent); }
		}
	}

	[Serializable]
	public class BasedOnFactionComponentOverridableData : IMapEntityComponentOverridableData
	{
		[LevelEditor("LevelEditor/BasedOnFactionComponentOverridableData/Type")]
		public BasedOnFactionComponentType Type;

		[LevelEditor("LevelEditor/BasedOnFactionComponentOverridableData/StartingTeam")]
		public StartingTeamInfo StartingTeam;

		[LevelEditor("LevelEditor/BasedOnFactionComponentOverridableData/IsCurrentlyOwned")]
		public bool IsCurrentlyOwned;

		[LevelEditor("LevelEditor/BasedOnFactionComponentOverridableData/RemoveIfNoPlayer")]
		public bool RemoveIfNoPlayer;
		/// <summary>
		/// Blueprint ids spawned for each of the four handled factions, cast to ushort on lookup.
		/// </summary>
		public AdventureMapEntities Arleon;
		public AdventureMapEntities Loth;
		public AdventureMapEntities Barya;
		public AdventureMapEntities Rana;

		/// <summary>
		/// Converts the index with GetFactionTypeFromIndex. A faction with no case logs a warning,
		/// sets ushort.MaxValue and returns false, and callers then spawn nothing.
		/// </summary>
		public bool TryGetFactionBlueprintId(int factionIndex, out ushort blueprintId)
		{
			FactionTypes factionType = factionIndex.GetFactionTypeFromIndex();
			switch (factionType)
			{
				case FactionTypes.Arleon:
					blueprintId = (ushort)Arleon;
					break;
				case FactionTypes.Loth:
					blueprintId = (ushort)Loth;
					break;
				case FactionTypes.Barya:
					blueprintId = (ushort)Barya;
					break;
				case FactionTypes.Rana:
					blueprintId = (ushort)Rana;
					break;
				default:
					Debug.LogWarning($"Unhandled case for faction {factionType} and BasedOnFactionComponent. Case needs to be added by a programmer!");
					blueprintId = ushort.MaxValue;
					return false;
			}

			return true;
		}

		/// <summary>
		/// Limited to 1–3 in the editor; copied into the spawned entity's level component data.
		/// </summary>
		[LevelEditor("LevelEditor/BasedOnFactionComponentOverridableData/Level"), MinMaxSlider(1, 3)]
		public int StartingLevel = 1;

		[LevelEditor("LevelEditor/BasedOnFactionComponentOverridableData/AllowChangesDuringGamePlay")]
		public bool AllowChangesDuringGamePlay = true;

		/// <summary>
		/// Id of the entity spawned for this instance, or -1 while none exists.
		/// </summary>
		[HideInInspector]
		public int CurrentlySpawnedMapEntityId = -1;
	}
}
