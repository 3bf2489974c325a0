/*
 * On the client, interacting with a magic gate key sends the interaction result straight away,
 * with no menu or confirmation step first.
 */
using Fennelia.Networking;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ClientMagicGateKeyComponent : CommonMagicGateKeyComponent, IClientMapEntityComponent
    {
        public override void Interact(int interactorId, UnityEngine.Vector2Int interactionPoint)
        {
            SendInteractionResult(interactorId, interactionPoint);
        }
    }
}
