/*
 * Builds commander options for retaking towns that the commander's team originally owned but that
 * are now claimed by some other team. For each such town it asks the AI map entity for the
 * commander's interaction actions and wraps the first exact CommanderInteractAction in a pooled
 * reclaim option. It returns the collected options as an already-completed Async.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Ai.Adventure
{
    public class AiDefensiveProvider : IAiOptionProvider<ICommanderState>
    {
        [Inject] private readonly IServerAdventureFacade _adventureFacade;
        [Inject] private readonly IAiPool _aiPool;
        
        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ICommanderState commander)
        {
            var options = new List<IAiOption<IDecisionInput>>();

            var lostTowns = _adventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(commander.TeamId, MapEntityCategory.Town);
            
            // Towns still held by the commander's team are skipped, and every other town in the
            // originally owned set becomes a reclaim target.
            foreach (var town in lostTowns.Where(t => !(t.GetComponent<IClaimableComponent>().ClaimedTeamId == commander.TeamId)))
            {
                var interactable = _adventureFacade.MapEntities.Get<IAIMapEntity>(town.Id);
                // Towns with no AI map entity, or with no actions for this commander, are skipped
                // without a warning.
                if (interactable != null)
                {
                    var interactActions = interactable.GetInteractionActions(commander.Id);
                    if (interactActions.Any())
                    {
                        // The match is on exact runtime type, so a subclass of
                        // CommanderInteractAction would not be picked.
                        var interactAction = interactActions.FirstOrDefault(i => i.GetType() == typeof(CommanderInteractAction));
                        if (interactAction != null)
                        {
                            var option = _aiPool.Option.Take<CommanderMoveAndReclaimTownOption>();
                            option.Reinitialize(commander, town, interactAction);
                            options.Add(option);
                        }
                        else
                        {
                            // Falls back to "unknown" when the town has no adventure map entity
                            // type to name in the warning.
                            var message = "unknown";
                            if (town.TryGetAdventureMapEntity(out var building))
                            {
                                message = $"{building}";
                            }
                            Debug.LogWarning($"Could not find an interaction action when trying to create option to reclaim building {message} with id {town.Id}");
                        }
                    }
                }
            }

            // An array copy of the collected options is returned, not the list itself.
            return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(options.ToArray());
        }
    }
}
