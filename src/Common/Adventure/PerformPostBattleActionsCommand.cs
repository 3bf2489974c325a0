/*
 * Turns a list of post-battle actions into follow-up requests. Only server-created requests pass
 * validation. The builder maps each action to one request: DisableIsGuardedComponent becomes a
 * request on the map entity, and ForceInteract becomes a request pairing the interactor with the
 * map entity.
 */
using System;
using Fennelia.Networking;
using SongsOfConquest;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Commands;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;



namespace SongsOfConquest.Common.Adventure
{
    public class PerformPostBattleActionsCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public PostBattleAction[] PostBattleActions;

            public Request(PostBattleAction[] postBattleActions)
            {
                PostBattleActions = postBattleActions;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // Requests are added in array order; an empty array adds nothing.
                foreach (var postBattleAction in request.PostBattleActions)
                {
                    switch (postBattleAction.ActionType)
                    {
                        case PostBattleActionType.DisableIsGuardedComponent:
                            Add(new DisableIsGuardedComponentCommand.Request(postBattleAction.MapEntityId));
                            break;
                        case PostBattleActionType.ForceInteract:
                            Add(new ForceInteractMapEntityCommand.Request(postBattleAction.InteractorId, postBattleAction.MapEntityId));
                            break;
                        // Any other action type throws InvalidOperationException partway through
                        // the loop, so each new PostBattleActionType needs its own case here
                        // before it can be used.
                        default: throw new InvalidOperationException($"Cannot perform post battle action:{postBattleAction.ActionType}. Code is needed!");
                    }
                    
                }
            }
        }
    }
}
