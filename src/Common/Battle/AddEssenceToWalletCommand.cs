/*
 * Server-only battle command that adds a positive amount of one essence type to a battle
 * commander's essence wallet. RequestValidator rejects client-sent requests, non-positive amounts,
 * inactive battles, unknown commanders and commanders whose definition usage is neither Default
 * nor Campaign. ResponseBuilder then copies commander id, essence type and amount into a Response,
 * and ResponseExecutor adds that amount to the commander's EssenceWallet. Request and Response
 * both render the same three fields as debug text.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class AddEssenceToWalletCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int CommanderId;
            public EssenceType EssenceType;
            public int EssenceAmount;

            public Request(int commanderId, EssenceType essenceType, int essenceAmount)
            {
                CommanderId = commanderId;
                EssenceType = essenceType;
                EssenceAmount = essenceAmount;
            }

            public string GetDebugInfo()
            {
                return $"CommanderId: {CommanderId}. EssenceType: {EssenceType}.  EssenceAmount: {EssenceAmount}";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;
            [Inject]
            private IWielderLookup _wielderLookup;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                // Zero or negative amounts fail, so this command can only increase a wallet.
                if (request.EssenceAmount <= 0)
                {
                    return Fail();
                }

                // Even a server-created request fails while no battle is active.
                if (!_battleFacade.IsBattleActive)
                {
                    return Fail();
                }

                ICommanderState requestedBattleCommander = _battleFacade.Commanders.Get(request.CommanderId);

                // A null commander fails here, before its Reference is passed to the wielder
                // lookup below.
                if (requestedBattleCommander == null)
                {
                    return Fail();
                }
                // The battle commander's Reference is resolved to its definition, and only the
                // Default and Campaign usage types may receive essence; every other usage fails.
                ICommanderDefinition commander = _wielderLookup.Get(requestedBattleCommander.Reference);
                if (commander.Usage != CommanderUsageType.Default && commander.Usage != CommanderUsageType.Campaign)
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            protected override void BuildResponse(Request request, int clientID)
            {
                // The three values pass through unchanged; AddBattleResponse decides whether
                // clients simulate the response or receive it after the server executes it.
                AddBattleResponse(new Response(request.CommanderId, request.EssenceType, request.EssenceAmount));
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public int CommanderId;
            public EssenceType EssenceType;
            public int EssenceAmount;

            public Response(int commanderId, EssenceType essenceType, int essenceAmount)
            {
                CommanderId = commanderId;
                EssenceType = essenceType;
                EssenceAmount = essenceAmount;
            }

            public string GetDebugInfo()
            {
                return $"CommanderId: {CommanderId}. EssenceType: {EssenceType}.  EssenceAmount: {EssenceAmount}";
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The commander is looked up again by id at execution time; the checks above ran
                // during validation, not here.
                _battleFacade.Commanders.Get(response.CommanderId).EssenceWallet.Add(response.EssenceType, response.EssenceAmount);
            }
        }
    }
}
