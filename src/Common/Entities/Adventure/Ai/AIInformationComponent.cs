/*
 * Blueprint for the AI information component: it creates empty overridable data, names the server
 * and client component types, and reports priority 0.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure.Ai
{
   public class AiInformationComponent : AbstractMapEntityComponentBlueprint
   {
      public int maxNationCount = 1;

      public override IMapEntityComponentOverridableData CreateOverridableData()
      {
         return new AiInformationComponentOverridableData();
      }

      public override Type ServerComponentType => typeof(ServerAiInformationComponent);
      public override Type ClientComponentType => typeof(ClientAiInformationComponent);
      public override int Priority => 0;
   }
}
