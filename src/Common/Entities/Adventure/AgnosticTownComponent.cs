/*
 * Blueprint for a town component whose serialized view radius and building type seed new
 * overridable data. That data starts owned, allows changes during play and is forced to the
 * neutral faction. Server and client use separate component classes.
 */
using System;
using Fennelia.Utilities;
using UnityEngine;
using Fennelia.GameConfig;
using Fennelia.Networking;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class AgnosticTownComponent : AbstractMapEntityComponentBlueprint
	{
		[SerializeField] private int ViewRadius = 8;
		[SerializeField] private ConvertTownBuildingType _buildingType;

		public override int MapEditorDisplayPriority => 999;

		public ConvertTownBuildingType BuildingType => _buildingType;
		
		public override IMapEntityComponentOverridableData CreateOverridableData()
		{
			// A new object is built on each call, so entities never share one data instance.
			return new AgnosticTownComponentOverridableData()
			{
				BuildingType = _buildingType,
				IsCurrentlyOwned = true,
				AllowChangesDuringGamePlay = true,
				ViewRadius = ViewRadius,
				ForcedFaction = new FactionReference(FactionTypes.Neutral)
			};
		}

		public override Type ServerComponentType => typeof(ServerAgnosticTownComponent);

		public override Type ClientComponentType => typeof(ClientAgnosticTownComponent);
	}
}
