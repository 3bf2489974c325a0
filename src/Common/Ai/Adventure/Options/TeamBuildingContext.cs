/*
 * Read-only bundle of a team's main commander and its towns, large settlements and small
 * settlements, read by the building options. The lists are stored by reference, not copied.
 * MainCommander can be null, and the wall-gate option handles that case.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class TeamBuildingContext
    {
        public ICommanderState MainCommander { get; }
        public List<IMapEntity> Towns { get; }
        public List<IMapEntity> LargeSettlements { get; }
        public List<IMapEntity> SmallSettlements { get; }

        public TeamBuildingContext(ICommanderState mainCommander, List<IMapEntity> towns, List<IMapEntity> largeSettlements, List<IMapEntity> smallSettlements)
        {
            MainCommander = mainCommander;
            Towns = towns;
            LargeSettlements = largeSettlements;
            SmallSettlements = smallSettlements;
        }
    }
}
