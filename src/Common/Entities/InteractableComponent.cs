/*
 * Blueprint for the interactable component. It names the server, client and AI component types and
 * sets a priority of -2, which is used when components are sorted.
 */
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    public class InteractableComponent: AbstractMapEntityComponentBlueprint
    {
        public Vector2Int[] LocalInteractionPoints;

        /// <summary>
        /// The new data holds the blueprint's own points array, not a copy.
        /// </summary>
        public override IMapEntityComponentOverridableData CreateOverridableData() =>new InteractableComponentOverridableData()
        { 
            LocalInteractionPoints = LocalInteractionPoints
        };

        public override System.Type ServerComponentType => typeof(ServerInteractableComponent);
        public override System.Type ClientComponentType => typeof(ClientInteractableComponent);
        public override System.Type AIComponentType => typeof(AIInteractableComponent);

        public override int Priority => -2;

    }
}
