/*
 * Finishes one commander joining another by turning a single request into two follow-up requests.
 * The validator passes only requests the server created and is validating itself, and only when
 * both commanders exist. The builder first queues a move of all troops from the joining commander
 * to the receiving commander, then queues removal of the joining commander. There is no Response
 * or executor of its own; the effects come entirely from the two added requests.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Levels;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class CompleteHostileJoinCommand : ICommandContainer
    {
        public static byte JoiningCommanderDoesNotExist = 1;
    
        public static byte ReceivingCommanderDoesNotExist = 1;
    
        public class Request : ICommandRequest
        {
            public int JoiningCommanderId;
    
            public int ReceivingCommanderId;
    
            /// <summary>
            /// The arguments run receiving first, then joining, the reverse of the field order;
            /// swapping them would move troops the other way and remove the wrong commander.
            /// </summary>
            public Request(int receivingCommanderId, int joiningCommanderId)
            {
                ReceivingCommanderId = receivingCommanderId;
                JoiningCommanderId = joiningCommanderId;
            }
        }
    
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
    
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Only a request the server made, validated on the server, can pass; on a client
                // this always fails.
                if (!info.isValidatingOnServer || !info.isServerCreatedRequest)
                {
                    return Fail();
                }
    
                if (_adventureFacade.Commanders.Get(request.JoiningCommanderId) == null)
                {
                    return Fail(JoiningCommanderDoesNotExist);
                }
    
                if (_adventureFacade.Commanders.Get(request.ReceivingCommanderId) == null)
                {
                    return Fail(ReceivingCommanderDoesNotExist);
                }
    
                return Succeed();
            }
        }
    
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // This is queued ahead of the removal so that, if requests run in the order they
                // are added, the troops leave the joining commander before it is removed.
                Add(new MassMergeAndMoveTroopsCommand.Request(TroopParentType.Commander,
                        request.JoiningCommanderId,
                        TroopParentType.Commander,
                        request.ReceivingCommanderId,
                        true));
                // isKilled and dropArtifacts are both false, so the joining commander is removed
                // without being counted as killed and without dropping its artifacts.
                Add(
                    new RemoveCommanderCommand.Request(request.JoiningCommanderId,
                        isKilled: false,
                        dropArtifacts: false));
            }
        }
    }
}
