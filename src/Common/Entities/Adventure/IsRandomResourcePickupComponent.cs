/*
 * Blueprint for the random resource pickup. It creates the matching overridable data and names the
 * server and client component types used for this entity.
 */
using Fennelia.Networking;
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class IsRandomResourcePickupComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new IsRandomResourcePickupComponentOverridableData();
        }

        public override Type ServerComponentType => typeof(ServerIsRandomResourcePickupComponent);
        public override Type ClientComponentType => typeof(ClientIsRandomResourcePickupComponent);
    }
}
