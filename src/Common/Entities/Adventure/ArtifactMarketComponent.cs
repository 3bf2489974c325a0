/*
 * Blueprint for an artifact market. New data starts with an empty, non-null array of artifacts for
 * sale, and the server, client and AI component types are named here.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
   public class ArtifactMarketComponent : AbstractMapEntityComponentBlueprint
   {
      public override IMapEntityComponentOverridableData CreateOverridableData()
      {
         return new ArtifactMarketComponentOverridableData() { ArtifactsForSale = Array.Empty<int>() };
      }

      public override Type ServerComponentType => typeof(ServerArtifactMarketComponent);

      public override Type ClientComponentType => typeof(ClientArtifactMarketComponent);

      public override Type AIComponentType => typeof(AIArtifactMarketComponent);
   }
}
