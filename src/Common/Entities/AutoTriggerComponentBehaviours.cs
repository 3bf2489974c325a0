/*
 * Auto trigger behaviour. The shared class exposes the trigger data and defines equality by entity
 * id. The server component registers with the auto-trigger controller on Initialize and
 * unregisters on Dispose. The controller then calls TryTrigger with a team and its commanders, and
 * HandleNewTurn each round. TryFires for the first commander meeting the criteria, disables the
 * entity when it does not repeat, and restarts the repeat countdown.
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
    public abstract class CommonAutoTriggerComponent : AbstractAdventureMapEntityComponent<AutoTriggerComponentOverridableData, EmptyMapEntityComponentStaticData, IAutoTriggerComponent>,
        IAutoTriggerComponent
    {
        protected const string TriggerControllerIdentifier = nameof(CommonAutoTriggerComponent);

        #region IAutoTriggerComponent

        public List<TriggerData> TriggerData => OverridableData.TriggerData;
        public string TriggerIdentifier => OverridableData.TriggerIdentifier;

        #endregion

        #region Object

        /// <summary>
        /// Equality and the hash both use the entity id, so List.Remove in the controller matches
        /// components by entity.
        /// </summary>
        public override bool Equals(object other)
        {
            return other is CommonAutoTriggerComponent component && Entity.Id == component.Entity.Id;
        }

        public override int GetHashCode()
        {
            return Entity.Id;
        }

        #endregion
    }

    public class ClientAutoTriggerComponent : CommonAutoTriggerComponent
    {
    }

    public class ServerAutoTriggerComponent : CommonAutoTriggerComponent, IServerMapEntityComponent, IAutoTrigger
    {
        [Inject] private IServerAdventureFacade _adventureFacade;
        [Inject] private IServerCommandProcessor _commandProcessor;
        [Inject] private IServerComponentTriggerController _triggerController;
        [Inject] private IGameCriteria _gameCriteria;
        [Inject] private IServerAutoTriggerController _autoTriggerController;
        
        #region IServerMapEntityComponent

        public override void Initialize()
        {
            _autoTriggerController.Register(this);
            base.Initialize();
        }

        public override void Dispose()
        {
            _autoTriggerController.Unregister(this);
            base.Dispose();
        }

        #endregion

        #region IAutoTrigger

        public void TryTrigger(int teamId, IEnumerable<int> commanderIds)
        {
            if (!Entity.IsEnabled)
            {
                return;
            }

            // Example: with RepeatRate 3, a firing sets TurnsUntilRepeat to 3, and after three
            // HandleNewTurn calls it reaches 0 and may fire again. A RepeatRate of 0 or less skips
            // this countdown.
            if (OverridableData.RepeatRate > 0 && OverridableData.TurnsUntilRepeat > 0)
            {
                return;
            }

            // Commanders are tried in the given order, and only the first that passes the criteria
            // fires; the return stops the rest.
            foreach (var commanderId in commanderIds)
            {
                if (_gameCriteria.Check(commanderId, Entity.Id, OverridableData.Criteria))
                {
                    _triggerController
                        .GetTriggerCommandsForEntity(OverridableData.Delay, Entity, OverridableData.TriggerIdentifier, OverridableData.TriggerData, commanderId,
                            TriggerExecutedCommand.TriggerSource.EntityAreaTrigger, RandomSeed(commanderId, teamId, RandomSeedType.PerCommander), TriggerControllerIdentifier)
                        .Execute(_commandProcessor);

                    // A non-repeating or OneShot trigger disables its entity right after firing.
                    if (OverridableData.RepeatRate <= 0 || OverridableData.OneShot)
                    {
                        _commandProcessor.ProcessServerRequest(new DisableMapEntityCommand.Request(Entity.Id));
                    }

                    OverridableData.TurnsUntilRepeat = OverridableData.RepeatRate;
                    
                    return;
                }
            }
            
            // When no commander passed, a OneShot trigger is disabled anyway, so it gets a single
            // check.
            if (OverridableData.OneShot)
            {
                _commandProcessor.ProcessServerRequest(new DisableMapEntityCommand.Request(Entity.Id));
            }
        }

        public void HandleNewTurn()
        {
            // Counts down with no lower bound; any value of 0 or less allows firing.
            OverridableData.TurnsUntilRepeat -= 1;
        }

        #endregion

        #region IMapEntityBehaviours

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }

        #endregion
    }
}
