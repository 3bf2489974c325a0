/*
 * Runtime behaviour of area triggers. The shared CanTrigger returns IgnoreAndProceed when the
 * component is disabled, the interactor is too far away, or the criteria fail. Otherwise it defers
 * to the common trigger controller with the trigger data and restriction. On the server,
 * HandleTriggerResult checks the criteria again and adds the controller's trigger commands to the
 * response builder; the client adds nothing.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using Zenject;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Common.Entities
{
    public abstract class CommonAreaTriggerComponent : AbstractAdventureMapEntityComponent<AreaTriggerComponentOverridableData, EmptyMapEntityComponentStaticData, IAreaTriggerComponent>,
        IAreaTriggerComponent
    {
        /// <summary>
        /// The class name serves as the identifier for both controllers, and the client and server
        /// subclasses share it.
        /// </summary>
        protected const string TriggerControllerIdentifier = nameof(CommonAreaTriggerComponent);

        [Inject] private ICommonComponentTriggerController _triggerController;
        [Inject] protected IGameCriteria _gameCriteria;

        #region Tap

        public override MapEntityValidationResult CanTrigger(int interactorId, float distance)
        {
            // Example: with Distance 1.0, a reported distance of 1.5 is ignored, while 1.0 goes on
            // to the controller.
            if (!OverridableData.Enabled || distance > OverridableData.Distance ||
                !_gameCriteria.Check(interactorId, Entity.Id, OverridableData.Criteria))
            {
                return new MapEntityValidationResult()
                {
                    Result = MapEntityValidationResult.ResultType.IgnoreAndProceed,
                    ComponentType = GetType()
                };
            }

            return _triggerController.CanTriggerMapEntity(OverridableData.TriggerData, OverridableData.Restriction, interactorId, Entity, GetType(), TriggerControllerIdentifier);
        }

        #endregion

        #region IAreaTriggerComponent

        public List<TriggerData> TriggerData => OverridableData.TriggerData;
        public string TriggerIdentifier => OverridableData.TriggerIdentifier;

        #endregion
    }

    public class ClientAreaTriggerComponent : CommonAreaTriggerComponent, IClientMapEntityComponent
    {
    }

    public class ServerAreaTriggerComponent : CommonAreaTriggerComponent, IServerMapEntityComponent
    {
        /// <summary>
        /// This is a separate server controller field; the base class keeps its own private common
        /// controller for CanTrigger.
        /// </summary>
        [Inject] private IServerComponentTriggerController _triggerController;

        #region Tap

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
            // Criteria are checked again at handling time, and if they fail nothing is added to
            // the response.
            if (!_gameCriteria.Check(interactorId, Entity.Id, OverridableData.Criteria))
            {
                return;
            }

            // The random seed is built per commander from the interactor id and its team id.
            var commands = _triggerController.GetTriggerCommandsForEntity(OverridableData.Delay, Entity, OverridableData.TriggerIdentifier, OverridableData.TriggerData, interactorId,
                TriggerExecutedCommand.TriggerSource.EntityAreaTrigger,
                RandomSeed(interactorId, AdventureFacade.Commanders.Get(interactorId).TeamId, RandomSeedType.PerCommander), TriggerControllerIdentifier);
            commands.AddToResponseBuilder(responseBuilder);
        }

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        #endregion
    }
}
