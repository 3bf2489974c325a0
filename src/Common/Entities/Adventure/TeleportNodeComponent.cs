/*
 * Gives a map entity a named teleport node whose Identifier is the Name set in the editor, which
 * defaults to Unnamed. The blueprint supplies the data and the server and client component types;
 * the server handlers do nothing.
 */
using System;
using Fennelia.Networking;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class TeleportNodeComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new TeleportNodeComponentOverridableData();
        }
        
        public override Type ServerComponentType => typeof(ServerTeleportNodeComponent);
        public override Type ClientComponentType => typeof(ClientTeleportNodeComponent);
    }

    [Serializable]
    public class TeleportNodeComponentOverridableData : IMapEntityComponentOverridableData
    {
        /// <summary>
        /// Default name for a new node; every node that keeps it has the same identifier.
        /// </summary>
        public const string UNNAMED_NODE = "Unnamed";
        
        [LevelEditor("LevelEditor/Identifier")]
        public string Name = UNNAMED_NODE;
    }

    
    public abstract class CommonTeleportNodeComponent : AbstractAdventureMapEntityComponent<TeleportNodeComponentOverridableData, EmptyMapEntityComponentStaticData, ITeleportNodeComponent>, ITeleportNodeComponent
    {
        public string Identifier => OverridableData.Name;
    }

    public class ClientTeleportNodeComponent : CommonTeleportNodeComponent, IClientMapEntityComponent
    {

    }

    public class ServerTeleportNodeComponent : CommonTeleportNodeComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
