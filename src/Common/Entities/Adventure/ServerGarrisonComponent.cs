/*
 * Server-side garrison component. It adds only the server interface's result handlers, and both
 * ignore their input.
 */
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking.Commands;
using Fennelia.Networking;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ServerGarrisonComponent : CommonGarrisonComponent, IServerMapEntityComponent
    {
        #region PUBLIC METHODS  

        /// <summary>
        /// Interaction and trigger results are deliberately no-ops; garrison behaviour stays in the
        /// shared base.
        /// </summary>
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }

        #endregion PUBLIC METHODS
    }
}
