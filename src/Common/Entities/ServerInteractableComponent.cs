/*
 * Server-side interactable component. When an interaction result arrives, it checks the game
 * criteria and runs the component's triggers through the server command processor.
 */
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities.Criteria;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    public class ServerInteractableComponent : CommonInteractableComponent, IServerMapEntityComponent
    {
        [Zenject.Inject]
        private IServerCommandProcessor _commandProcessor;
        
        [Zenject.Inject]
        private IServerComponentTriggerController _triggerController;

        [Zenject.Inject]
        private IGameCriteria _gameCriteria;
        
        /// <summary>
        /// Nothing happens unless the criteria pass for this interactor and entity. The trigger
        /// commands get a per-commander random seed built from the interactor's team in the facade.
        /// After the triggers run, any restriction other than None sends a forced-interaction
        /// request for the entity.
        /// </summary>
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            if (_gameCriteria.Check(interactorId, Entity.Id, OverridableData.Criteria))
            {
                _triggerController.GetTriggerCommandsForEntity(OverridableData.Delay,
                    Entity,
                    OverridableData.TriggerIdentifier,
                    OverridableData.TriggerData,
                    interactorId,
                    TriggerExecutedCommand.TriggerSource.EntityInteraction,
                    RandomSeed(interactorId, AdventureFacade.Commanders.Get(interactorId).TeamId, RandomSeedType.PerCommander),
                    TriggerControllerIdentifier).Execute(_commandProcessor);

                if (OverridableData.Restriction.Restriction != InteractionRestrictionType.None)
                {
                    _commandProcessor.ProcessServerRequest(
                        new ForceInteractMapEntityCommand.Request(interactorId, Entity.Id));
                }
            }
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
            
        }
    }
}
