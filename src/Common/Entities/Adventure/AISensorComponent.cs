/*
 * Holds the data for an AI sensor map-entity component. Level editors can set optional
 * self-destruction after a number of rounds and a list of considerations, each a type with a grid
 * size. A creation round starts unset. CommonAISensorComponent binds this overridable data and an
 * empty static data class to the shared adventure component base.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using Newtonsoft.Json;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
	[System.Serializable]
	public class AISensorConsiderationData
	{
		public AISensorConsiderationType Type;
		public Vector2Int Size;
	}

	[System.Serializable]
	public class AISensorComponentOverridableData : IMapEntityComponentOverridableData
	{
		/// <summary>
		/// Marks CreationRound as not yet recorded.
		/// </summary>
		public static int InvalidCreationRound = -1;
		
		[LevelEditor("LevelEditor/AISensorComponentOverridableData/ShouldSelfDestruct", false, ContentProfileType.RealmWars)]
		public bool ShouldSelfDestruct = false;
		
		[LevelEditor("LevelEditor/AISensorComponentOverridableData/RoundsUntilSelfDestruct", false, ContentProfileType.RealmWars)]
		[LevelEditorShowIf(nameof(ShouldSelfDestruct), true)]
		public int RoundsUntilSelfDestruct = 5;
		
		[LevelEditor("LevelEditor/AISensorComponentOverridableData/Considerations", false, ContentProfileType.RealmWars)]
		public List<AISensorConsiderationData> Considerations = new()
		{
			new AISensorConsiderationData
			{
				Type = AISensorConsiderationType.BlockMovement,
				Size = new Vector2Int(4, 4)
			}
		};
		
		public int CreationRound = InvalidCreationRound;
	}

	public class AISensorComponentStaticData : IMapEntityComponentStaticData
	{
	}

	public abstract class CommonAISensorComponent
		: AbstractAdventureMapEntityComponent<AISensorComponentOverridableData, AISensorComponentStaticData,
			IAISensorComponent>, IAISensorComponent
	{
	}
}
