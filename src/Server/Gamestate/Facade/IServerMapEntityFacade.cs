/*
 * Creates map entity states from formats, either singly or as a list for an owning team, and
 * resolves the child entity formats for a parent blueprint at a position.
 */
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using SongsOfConquest.Common.Map;
using System.Collections.Generic;
using SongsOfConquest.Common;

namespace SongsOfConquest.Server.Gamestate.Facade
{
    public interface IServerMapEntityFacade : ICommonMapEntityFacade, IMapEntityLookup
    {
        IMapEntityState CreateState(MapEntityFormat mapEntityFormat, int bacteriaScalingLevel = -1);
        List<IMapEntityState> CreateAllStates(MapEntityFormat mapEntityFormat, StartingTeamInfo owningTeamInfo, int bacteriaScalingLevel = -1);

        /// <summary>
        /// parentLevel defaults to -1 when the caller gives none, as bacteriaScalingLevel does
        /// above.
        /// </summary>
        MapEntityFormat[] GetChildEntityFormats(ushort parentBlueprintId, Vector2Int parentPosition, int parentLevel = -1);
    }
}
