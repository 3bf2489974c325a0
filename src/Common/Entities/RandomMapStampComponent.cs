/*
 * Editor blueprint for the random-map stamp: it returns its serialized data as the overridable
 * data and names the server and client component types to create.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    public class RandomMapStampComponent : AbstractMapEntityComponentBlueprint
    {
        [SerializeField]
        RandomMapStampComponentOverrideableData _data;

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return _data;
        }

        public override Type ServerComponentType => typeof(ServerRandomMapStampComponent);
        public override Type ClientComponentType => typeof(ClientRandomMapStampComponent);
        public override int Priority => 0;
    }
}
