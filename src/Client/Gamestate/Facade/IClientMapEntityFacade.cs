/*
 * Adds town detail queries. Own-team details are looked up by team id. Hostile details depend on
 * the scouting level, with defaults of no provider key, a comparison commander of -1, and
 * canBeAttackedByCurrentWielder false.
 */
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Details;

namespace SongsOfConquest.Client.Gamestate.Facade
{
	public interface IClientMapEntityFacade : ICommonMapEntityFacade, IMapEntityLookup
	{
		IDetails GetTownDetails(IMapEntity entity, int teamId);
		IDetails GetHostileTownDetails(IMapEntity entity, ScoutingDetailLevel scoutingDetailLevel, string scoutingProviderKey = null, int comparisonCommanderId = -1, bool canBeAttackedByCurrentWielder = false);
	}
}
