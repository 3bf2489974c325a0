/*
 * Client-side commander storage component: every interaction sends its result first, then runs the
 * base interaction.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [UsedImplicitly]
    public class ClientCommanderStorageComponent : CommonCommanderStorageComponent, IClientMapEntityComponent
    {
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            SendInteractionResult(interactorId, interactionPoint);
            base.Interact(interactorId, interactionPoint);
        }
    }
}
