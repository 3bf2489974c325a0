/*
 * Records which partnership won and by which condition, then lets clients react. Only
 * server-created requests pass validation. The builder prefers the map's custom win text over the
 * request's text and emits a mergeable response. On clients, executing that response increments
 * the finished-games counter in client settings; the server does nothing.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class WinConditionCompletedCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int WinningPartnershipId;
            public AdventureWinCondition Condition;
            public string CustomText = string.Empty;

            /// <summary>
            /// The text defaults to an empty string. An explicit null replaces the field
            /// initializer's empty value.
            /// </summary>
            public Request(int winningPartnershipId, AdventureWinCondition condition, string customText = "")
            {
                WinningPartnershipId = winningPartnershipId;
                Condition = condition;
                CustomText = customText;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Requests created by a client are always refused.
                if (info.isServerCreatedRequest == false)
                {
                    return Fail();
                }

                return Succeed();
            }
        }


        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                var customWinText = request.CustomText;
                var mapDefinedCustomWinText = _adventureFacade.Level.GetMap().Metadata.CustomWinText;

                // Map text wins whenever it is non-empty. For example, request text "A" with map
                // text "B" gives "B"; with null or empty map text the result stays "A".
                if (string.IsNullOrEmpty(mapDefinedCustomWinText) == false)
                {
                    customWinText = mapDefinedCustomWinText;
                }
                
                // The response carries the already resolved text, so executors do not need to
                // consult the map.
                Add(new Response(request.WinningPartnershipId, request.Condition, customWinText), ResponseProcessType.Mergeable);
            }
        }

        public class Response : ICommandResponse
        {
            public int WinningPartnershipId;
            public AdventureWinCondition Condition;
            public string CustomText = string.Empty;

            public Response(int winningPartnershipId, AdventureWinCondition condition, string customText = "")
            {
                WinningPartnershipId = winningPartnershipId;
                Condition = condition;
                CustomText = customText;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private IClientSettings _clientSettings;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The server keeps no client-side statistics.
                if (info.isServer)
                {
                    return;
                }

                // Increments once for each response this client executes.
                _clientSettings.TotalAdventureGamesFinishedCount++;
            }
        }
    }
}
