/*
 * Decides whether a commander may fire the triggers on a map entity or on another commander. Both
 * checks first work out whether the commander's team is AI-controlled. If no trigger in the list
 * accepts that interactor, they stop early; otherwise the InteractionRestriction decides, using
 * the facade and faction lookup injected by Zenject. The entity path returns the restriction's
 * validation result as it is, while the commander path reduces it to a success flag.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Gamestate;
using Zenject;
using SongsOfConquest.Common.Ai;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class CommonComponentTriggerController : ICommonComponentTriggerController
    {
        [Inject] private ICommonAdventureFacade _facade;
        [Inject] private IFactionLookup _factionLookup;

        public MapEntityValidationResult CanTriggerMapEntity(List<TriggerData> triggerData,
            InteractionRestriction restriction, int commanderId,
            IMapEntity entity, System.Type componentType, string identifier = null)
        {
            var commander = _facade.Commanders.Get(commanderId);
            // A commander id that resolves to no commander counts as human, so no trigger is
            // skipped for being closed to AI.
            var isAi = commander != null && _facade.Teams.Get(commander.TeamId).AiMode != AiMode.Human;
            // If all triggers are marked to not be triggered by ai we simply cut it out completely.
            if (SkipAllTriggers(isAi, triggerData))
            {
                // Returns IgnoreAndProceed tagged with the component type without consulting the
                // restriction at all.
                return new MapEntityValidationResult()
                {
                    Result = MapEntityValidationResult.ResultType.IgnoreAndProceed,
                    ComponentType = componentType,
                };
            }

            return restriction.CanInteract(commanderId, _facade, entity.TriggerStats, componentType, _factionLookup,
                identifier);
        }

        public CanTriggerCommanderResult CanTriggerCommander(ICommanderState interactingCommander,
            CommanderTriggerData triggerData)
        {
            var isAi = interactingCommander != null &&
                       _facade.Teams.Get(interactingCommander.TeamId).AiMode != AiMode.Human;
            if (SkipAllTriggers(isAi, triggerData.TriggerData))
            {
                return new CanTriggerCommanderResult()
                {
                    Success = false
                };
            }

            // Passes the commander's runtime type as the component type and no identifier.
            var result = triggerData.Restriction.CanInteract(interactingCommander.Id, _facade,
                triggerData.InteractionStats, interactingCommander.GetType(), _factionLookup, null);

            var successful = false;
            // Only Interact and InteractAndStop count as success; any other result type yields
            // false.
            if (result.Result == MapEntityValidationResult.ResultType.Interact ||
                result.Result == MapEntityValidationResult.ResultType.InteractAndStop)
            {
                successful = true;
            }

            return new CanTriggerCommanderResult()
            {
                Success = successful
            };
        }

        /// <summary>
        /// Keeps, in their original order, the triggers the interactor may fire; for a human
        /// interactor every trigger is kept.
        /// </summary>
        protected List<TriggerData> FilterTriggerData(bool interactorIsAi, List<TriggerData> originalTriggerData)
        {
            var returnList = new List<TriggerData>(originalTriggerData.Count);
            foreach (var trigger in originalTriggerData)
            {
                if (ShouldSkip(interactorIsAi, trigger))
                {
                    continue;
                }

                returnList.Add(trigger);
            }

            return returnList;
        }

        /// <summary>
        /// True when no trigger survives ShouldSkip; an empty list also returns true, so an entity
        /// with no triggers is skipped even for humans.
        /// </summary>
        private bool SkipAllTriggers(bool interactorIsAi, List<TriggerData> originalTriggerData)
        {
            foreach (var trigger in originalTriggerData)
            {
                if (ShouldSkip(interactorIsAi, trigger))
                {
                    continue;
                }

                return false;
            }

            return true;
        }

        private bool ShouldSkip(bool interactorIsAi, TriggerData trigger)
        {
            // Humans are never filtered; AI interactors lose only triggers whose
            // CanBeTriggeredByAi is false.
            return interactorIsAi && !trigger.CanBeTriggeredByAi;
        }
    }
}
