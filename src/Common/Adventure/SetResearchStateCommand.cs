/*
 * Toggles the enabled flag of an existing research state. Only server-created requests for a
 * research id present in the facade pass validation. The builder copies the id and flag into the
 * response unchanged, and the executor writes the flag onto the stored state.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Server.Gamestate;
using Zenject;
using AdventureFacade = SongsOfConquest.Common.Gamestate.ICommonAdventureFacade;

namespace SongsOfConquest.Common.Adventure
{
    public class SetResearchStateCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int  ResearchId;
            public bool IsEnabled;

            public Request(int researchId, bool isEnabled)
            {
                ResearchId = researchId;
                IsEnabled = isEnabled;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private AdventureFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var research = _facade.Research.Get(request.ResearchId);
                // Both conditions fold into one result, so a client-created request and an unknown
                // id fail the same way, with no distinguishing code.
                return new ValidationResult(info.isServerCreatedRequest && research != null);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.ResearchId, request.IsEnabled));
            }
        }

        public class Response : ICommandResponse
        {
            public int  ResearchId;
            public bool IsEnabled;

            public Response(int researchId, bool isEnabled)
            {
                ResearchId = researchId;
                IsEnabled = isEnabled;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private AdventureFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The research is looked up again at execution time. If it is absent, nothing
                // happens, so a response for an id no longer present is ignored instead of
                // throwing.
                IResearchState researchState = _facade.Research.Get(response.ResearchId);
                if (researchState != null)
                {
                    researchState.IsEnabled = response.IsEnabled;
                }
            }
        }
    }
}
