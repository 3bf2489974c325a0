/*
 * Client-side map entity that carries out interactions and selections. After the same validation
 * the base class performs, it runs each willing component in priority order.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{

    public class ClientMapEntity : AbstractMapEntity, IClientMapEntity
    {
        public ClientMapEntity(IMapEntityState state) : base(state) { }

        /// <summary>
        /// When CanInteract refuses, returns false along with the validation results. Otherwise it
        /// runs the components and returns true, leaving validations as CanInteract produced them.
        /// </summary>
        public bool Interact(int interactorId, Vector2Int interactionPoint, out IEnumerable<MapEntityValidationResult> validations)
        {
            if (!CanInteract(interactorId, out validations)) return false;

            // The cost is taken before any component runs, so a visit recorded during the
            // interaction does not change it.
            var spendsMovement = TryGetInteractingCommander(interactorId, out var interactor) && !interactor.FreeInteraction;
            var interactionCost = spendsMovement ? GetInteractionCost(interactor.Id) : 0;

            // Each component is asked CanInteract again and interacts only if its own result says
            // so. The walk ends at the first result that asks to stop. ToArray takes a copy of the
            // sequence before any component runs.
            foreach (var component in GetSortedComponents().Cast<IClientMapEntityComponent>().ToArray())
            {
                var validationResult = component.CanInteract(interactorId);
                ShouldInteractOrStop(validationResult, out var shouldInteract, out var shouldStop);

                if (shouldInteract)
                    component.Interact(interactorId, interactionPoint);
                
                if (shouldStop) break;
            }

            // Movement is spent after the components have run, using the cost worked out before
            // they ran.
            if (spendsMovement)
                _adventureFacade.Commands.DecreaseMovement(interactor.Id, interactionCost);
            
            return true;
        }

        /// <summary>
        /// Unlike CanSelect, this also calls Select on every willing component up to the first
        /// stop. Returns true if at least one component was selected, along with every result it
        /// checked.
        /// </summary>
        public bool Select(int teamId, out MapEntityValidationResult[] validations)
        {
            var validationList = new List<MapEntityValidationResult>();

            var result = false;
            foreach (var component in GetSortedComponents().Cast<IClientMapEntityComponent>().ToArray())
            {
                var validationResult = component.CanSelect(teamId);
                validationList.Add(validationResult);
                
                
                ShouldInteractOrStop(validationResult, out var shouldInteract, out var shouldStop);
                
                if (shouldInteract)
                {
                    component.Select(teamId);
                    result = true;
                }

                if (shouldStop) break;
            }
            
            validations = validationList.ToArray();
            return result;
        }
    }
}
