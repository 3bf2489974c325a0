/*
 * Gives the shared troop-storage logic a client, AI and server form. The client form adds nothing.
 * The AI form never offers actions and tells interaction checks to ignore it and go on. The server
 * form leaves its interaction and trigger handlers empty.
 */
#nullable enable
using Fennelia.Networking;
using Fennelia.UtilityAI;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ClientTroopStorageComponent : CommonTroopStorageComponent, IClientMapEntityComponent
    {
        
    }

    public class AITroopStorageComponent : CommonTroopStorageComponent, IAIMapEntityComponent
    {
        /// <summary>
        /// Empty override, so the base check that requires an attackable component is not run for
        /// the AI form.
        /// </summary>
        public override void Initialize()
        {
            
        }

        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            // IgnoreAndProceed, tagged with this component's type, lets other components decide
            // the interaction.
            return new MapEntityValidationResult() { Result = MapEntityValidationResult.ResultType.IgnoreAndProceed, ComponentType = GetType() };
        }

        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            return Enumerable.Empty<IAiAction>();
        }
    }

    public class ServerTroopStorageComponent : CommonTroopStorageComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
