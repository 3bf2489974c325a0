/*
 * On the client, an interaction calls SendInteractionResult first and then runs the base class's
 * Interact.
 */
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    public class ClientInteractableComponent : CommonInteractableComponent, IClientMapEntityComponent
    {
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            SendInteractionResult(interactorId, interactionPoint);
            base.Interact(interactorId, interactionPoint);
        }
    }
}
