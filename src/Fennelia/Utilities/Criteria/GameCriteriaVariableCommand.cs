/*
 * Networked command that changes a criteria variable. Request carries the variable's key, an
 * operator and an amount. The validator accepts it only when the server created it and is also
 * validating it. ResponseBuilder copies every field into a Response marked Global.
 * ResponseExecutor then applies the operator to the variable fetched or created through the
 * manager.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Zenject;

namespace Fennelia.Utilities.Criteria
{
    public class GameCriteriaVariableCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public string identifier;
            public GameCriteriaVariableType type;
            public string typeIdentifier;
            public GameCriteriaVariableOperator @operator;
            public int value;

            public Request(string identifier, GameCriteriaVariableType type, string typeIdentifier, GameCriteriaVariableOperator @operator, int value)
            {
                this.identifier = identifier;
                this.type = type;
                this.@operator = @operator;
                this.typeIdentifier = typeIdentifier;
                this.value = value;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            /// <summary>
            /// Both flags must be true, so a request a client created fails validation, as does one
            /// validated anywhere but the server.
            /// </summary>
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) => new(info.isServerCreatedRequest && info.isValidatingOnServer);
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            /// <summary>
            /// The Response mirrors the Request field for field; the amount is not modified between
            /// request and execution.
            /// </summary>
            protected override void Build(Request request, int clientID) => Add(new Response()
            {
                identifier = request.identifier,
                type = request.type,
                @operator = request.@operator,
                typeIdentifier = request.typeIdentifier,
                value = request.value
            }, ResponseProcessType.Global);
        }

        public class Response : ICommandResponse
        {
            public string identifier;
            public GameCriteriaVariableType type;
            public string typeIdentifier;
            public GameCriteriaVariableOperator @operator;
            public int value;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
         
            [Inject]
            private IGameCriteriaVariableManager _manager;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // A missing variable is created with value 0 before the operator runs, so Add 5
                // gives 5, Subtract 5 gives -5, and Set 5 gives 5.
                var variable = _manager.Get(response.identifier, response.type, response.typeIdentifier);
                switch (response.@operator)
                {
                    case GameCriteriaVariableOperator.Add:
                        variable.value += response.value;
                        break;
                    case GameCriteriaVariableOperator.Set:
                        variable.value = response.value;
                        break;
                    case GameCriteriaVariableOperator.Subtract:
                        variable.value -= response.value;
                        break;
                    default:
                        // An unknown operator throws after Get has run, so a newly created
                        // variable stays registered at 0.
                        throw new ArgumentOutOfRangeException($"Missing implementation for {response.@operator}");
                }
            }
        }

    }
}
