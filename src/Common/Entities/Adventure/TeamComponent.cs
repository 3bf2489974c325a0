/*
 * Lets a map entity carry an owning team chosen in the level editor. The blueprint creates the
 * per-placement data and names the server and client component types, and CommonTeamComponent
 * turns the stored StartingTeamInfo into a numeric TeamId. The server handlers do nothing.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class TeamComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new TeamComponentOverridableData();
        }

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            return new EmptyMapEntityComponentStaticData();
        }

        public override Type ServerComponentType => typeof(ServerTeamComponent);
        public override Type ClientComponentType => typeof(ClientTeamComponent);
        public override int Priority => 2;
    }
    
    [Serializable]
    public class TeamComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/OwningTeam")]
        public StartingTeamInfo OwningTeam = new StartingTeamInfo();
    }
    

    public abstract class CommonTeamComponent : AbstractAdventureMapEntityComponent<TeamComponentOverridableData, EmptyMapEntityComponentStaticData, ITeamComponent>, ITeamComponent
    {
        /// <summary>
        /// The getter subtracts one from the stored enum value, so a stored value of 1 reads as
        /// team 0 and a stored value of 0 reads as -1. The setter passes the raw id to SetTeamId
        /// rather than writing the enum directly.
        /// </summary>
        public int TeamId
        {
            get
            {
                return (int)this.OverridableData.OwningTeam.Team - 1;
            }
            set
            {
                this.OverridableData.OwningTeam.SetTeamId(value);
            }
        }
    }

    public class ClientTeamComponent : CommonTeamComponent, IClientMapEntityComponent
    {
    }

    public class ServerTeamComponent : CommonTeamComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
