/*
 * Blueprint for the landscaper entity. It creates LandscaperComponentOverridableData and names the
 * server and client landscaper component types.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class LandscaperComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new LandscaperComponentOverridableData();
        }

        public override Type ServerComponentType => typeof(ServerLandscaperComponent);
        public override Type ClientComponentType => typeof(ClientLandscaperComponent);
    }
}
