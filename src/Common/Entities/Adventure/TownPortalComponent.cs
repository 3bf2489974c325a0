/*
 * Declares a town portal component with no data or behavior of its own. The blueprint gives empty
 * overridable data and names the server and client component types, and the shared and client
 * classes add nothing.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class TownPortalComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new EmptyMapEntityComponentOverridableData();
        }
        
        public override Type ServerComponentType => typeof(ServerTownPortalComponent);
        public override Type ClientComponentType => typeof(ClientTownPortalComponent);
    }

    public abstract class CommonTownPortalComponent : AbstractAdventureMapEntityComponent<EmptyMapEntityComponentOverridableData, EmptyMapEntityComponentStaticData, ITownPortalComponent>, ITownPortalComponent
    {
    }

    public class ClientTownPortalComponent : CommonTownPortalComponent
    {

    }
}
