/*
 * Defines a named waypoint on the map: the blueprint creates its editable data and names the
 * server and client component types. The shared component exposes the data's name as its
 * identifier; the client form adds nothing and the server form ignores interaction and trigger
 * results.
 */
using System;
using Fennelia.Networking;
using Newtonsoft.Json;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class WaypointComponent : AbstractMapEntityComponentBlueprint
    {
        /// <summary>
        /// Each call returns new data with the default name.
        /// </summary>
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new WaypointComponentOverridableData();
        }

        public override Type ServerComponentType => typeof(ServerWaypointComponent);
        public override Type ClientComponentType => typeof(ClientWaypointComponent);
    }

    [Serializable]
    public class WaypointComponentOverridableData : IMapEntityComponentOverridableData
    {
        public const string UNNAMED_WAYPOINT = "Unnamed";
        
        [LevelEditor("LevelEditor/Identifier")]
        public string Name = UNNAMED_WAYPOINT;
    }

    public abstract class CommonWaypointComponent : AbstractAdventureMapEntityComponent<WaypointComponentOverridableData, EmptyMapEntityComponentStaticData, IWaypointComponent>, IWaypointComponent
    {
        /// <summary>
        /// Reads the name on each access, so later changes to the data show here.
        /// </summary>
        public string Identifier => OverridableData.Name;
    }
    
    public class ClientWaypointComponent : CommonWaypointComponent, IClientMapEntityComponent
    {
    }
    
    public class ServerWaypointComponent : CommonWaypointComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
