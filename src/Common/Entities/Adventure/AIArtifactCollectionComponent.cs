/*
 * Gives the AI one way to act on an artifact-collection map entity. It takes a commander-interact
 * action from the shared AI pool and binds it to the visiting commander and this entity.
 */
using System.Collections.Generic;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Action;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
   public class AIArtifactCollectionComponent : CommonArtifactCollectionComponent, IAIMapEntityComponent
   {
      [Inject]
      private IAiPool _aiPool;

      [Inject]
      private AdventureDecisionInput _decisionInput;

      public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
      {
         var commander = AdventureFacade.Commanders.Get(interactorId);
         var mapEntity = AdventureFacade.MapEntities.Get(Entity.Id);
         // Reinitialize binds the pooled action to this commander and entity, with an empty result
         // and this component's type, before it is handed to the AI.
         var interactContext = _aiPool.Action.Take<CommanderInteractAction>();
         interactContext.Reinitialize(commander, mapEntity, new EmptyMapEntityResult(), CommonComponentType);
         return new[] { interactContext };
      }
   }
}
