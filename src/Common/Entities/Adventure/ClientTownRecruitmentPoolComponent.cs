/*
 * Client-side town pool: on interaction it first runs the one-argument Interact overload for the
 * interactor, then the inherited two-argument handling.
 */
using Fennelia.Networking;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ClientTownRecruitmentPoolComponent : CommonTownRecruitmentPoolComponent, IClientMapEntityComponent
    {
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            Interact(interactorId);
            base.Interact(interactorId, interactionPoint);
        }
    }
}
