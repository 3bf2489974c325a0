/*
 * Declares lookups of map entity blueprints and details for both battle and adventure maps. Battle
 * details depend on caster information. Adventure details take a ushort blueprint id plus the
 * team's resources, purchased research, available buildings and a queue-full flag, so they are
 * built from that team's situation.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Details
{
	public interface IMapEntityManifestRetriever
	{
		BattleMapEntityDetails GetBattleDetailsFromBlueprint(BattleMapEntities mapEntityType, BacteriaCasterInformation casterInformation);

		AdventureMapEntityDetails GetAdventureDetailsFromBlueprint(
            ushort blueprintId,
            ITeamResourcesState availableResources,
            List<ResearchTypes> purchasedResearch,
            IEnumerable<BuildingRequirementBuilding> availableBuildings,
            bool queueFull);

		IMapEntityBlueprint GetAdventureBlueprint(AdventureMapEntities entity);

        IMapEntityBlueprint GetBattleBlueprint(BattleMapEntities entity);
	}
}
