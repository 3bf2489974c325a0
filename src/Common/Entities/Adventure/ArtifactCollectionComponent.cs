/*
 * Blueprint for a pile of artifacts on the map. New data starts with an empty artifact array, not
 * null, and the server, client and AI component types are named so each side gets its own
 * behaviour.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
   public class ArtifactCollectionComponent : AbstractMapEntityComponentBlueprint
   {
      public override IMapEntityComponentOverridableData CreateOverridableData()
      {
         return new ArtifactCollectionComponentOverridableData { ContainedArtifacts = Array.Empty<int>() };
      }

      public override Type ServerComponentType => typeof(ServerArtifactCollectionComponent);

      public override Type ClientComponentType => typeof(ClientArtifactCollectionComponent);

      public override Type AIComponentType => typeof(AIArtifactCollectionComponent);
   }
}
