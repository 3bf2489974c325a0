/*
 * Removes every bacteria from one battle state owner by turning the request into one
 * RemoveBattleBacteriaCommand request per bacteria. The validator requires server-side validation,
 * a server-created request, an active battle and an owner found by id and resolved type. The
 * builder then reads that owner's current Bacterias and adds a removal request for each one, so
 * the actual removal and its per-entry checks happen in that command. No response or executor is
 * defined here.
 */
using System;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Battle.Bacterias
{
    public class RemoveBattleBacteriasFromOwnerCommand: ICommandContainer
    {
        public class Request: ICommandRequest
        {
            public int StateId;
            public string StateTypeName;

            public Request(int stateId, Type stateType)
            {
                StateId = stateId;
                StateTypeName = stateType.AssemblyQualifiedName;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                bool isValid = false;
                Type stateType = Type.GetType(request.StateTypeName);
                if (info.isValidatingOnServer && info.isServerCreatedRequest && _battleFacade.IsBattleActive && _battleFacade.Bacterias.GetOwner(request.StateId, stateType)!=null)
                {
                    isValid = true;
                }

                return new ValidationResult(isValid);
            }
        }

        public class ResponseBuilder: AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;
            protected override void BuildResponse(Request request, int clientID)
            {
                var stateType = Type.GetType(request.StateTypeName);
                var stateOwner = _battleFacade.Bacterias.GetOwner(request.StateId, stateType);
                // An owner with no bacteria adds no requests; one with three adds three
                // single-entry removal requests in list order.
                foreach (var bacteriaReference in stateOwner.Bacterias)
                {
                    Add(new RemoveBattleBacteriaCommand.Request(request.StateId, stateType, bacteriaReference));
                }
            }
        }

    }
}
