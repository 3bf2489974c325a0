/*
 * Gives the AI a trade option at an artifact market. The option is one pooled trade action for the
 * visiting commander, with empty artifact lists on both sides; if the pool hands back nothing,
 * there is no option.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
   public class AIArtifactMarketComponent : CommonArtifactMarketComponent, IAIMapEntityComponent
   {
      [Inject]
      private ICommonAdventureFacade _facade;

      [Inject]
      private IAiPool _aiPool;

      public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
      {
         var commander = _facade.Commanders.Get(interactorId);

         var acquire = _aiPool.Action.Take<CommanderTradeArtifactsAtMapEntityAction>(); 
         // When the pool returns null, the market offers the AI no action at all instead of
         // failing.
         if(acquire != null)
         {
            // Both artifact lists start empty, so this call only binds the commander and the
            // market entity.
            acquire.Reinitialize(commander, Entity, Enumerable.Empty<IArtifactState>(), Enumerable.Empty<IArtifactState>());
            return new[] { acquire };
         }

         return Enumerable.Empty<IAiAction>();
      }
   }
}
