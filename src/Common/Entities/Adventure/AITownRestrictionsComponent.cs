/*
 * Blueprint for the AI town restrictions component: it supplies fresh, empty overridable data and
 * names the server and client component types built from it.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
   public class AITownRestrictionsComponent : AbstractMapEntityComponentBlueprint
   {
      public override IMapEntityComponentOverridableData CreateOverridableData()
      {
         return new AITownRestrictionsComponentOverridableData();
      }

      public override Type ServerComponentType => typeof(ServerAITownRestrictionsComponent);

      public override Type ClientComponentType => typeof(ClientAITownRestrictionsComponent);
   }
}
