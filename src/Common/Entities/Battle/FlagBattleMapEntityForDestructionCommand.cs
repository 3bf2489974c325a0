namespace SongsOfConquest.Common.Entities.Battle
{
    using Fennelia.Networking;
    using SongsOfConquest.Common.Battle;
    using SongsOfConquest.Server.Battle;
    using Zenject;

    /// <summary>
    /// Flags a battle map entity for destruction in the future.
    /// </summary>
    public class FlagBattleMapEntityForDestructionCommand : ICommandContainer
    {
        /// <summary>
        /// Container for the request to flag a battle map entity for destruction.
        /// </summary>
        public class Request : ICommandRequest
        {
            /// <summary>
            /// The id of the battle map entity to destroy.
            /// </summary>
            public int MapEntityId;

            /// <summary>
            /// Initializes a new instance of the <see cref="Request"/> class.
            /// </summary>
            /// <param name="mapEntityId"><inheritdoc cref="MapEntityId" /></param>
            public Request(int mapEntityId)
            {
                this.MapEntityId = mapEntityId;
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// The request validator for Requests to flag an entity for battle map entity destruction.
        /// </summary>
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            /// <summary>
            /// The facade that provides access to battle efficiently.
            /// </summary>
            [Inject]
            private readonly ICommonBattleFacade _battleFacade;

            /// <inheritdoc cref="AbstractCommandRequestValidator{T}.Validate(T,int,ValidationInfo)" />
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Flagging follows the same rule as destroy: it must be server-created and the
                // target must exist.
                return new ValidationResult(info.isServerCreatedRequest && _battleFacade.MapEntities.Exists(request.MapEntityId));
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response builder for the battle map entity destruction flagging.
        /// </summary>
        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            /// <inheritdoc cref="AbstractBattleCommandResponseBuilder{T}.BuildResponse(T,int)" />
            protected override void BuildResponse(Request request, int clientID)
            {
                // Flag the entity for destruction
                this.AddBattleResponse(new Response(request.MapEntityId));
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response container for the battle map entity destruction flagging.
        /// </summary>
        public class Response : ICommandResponse
        {
            /// <summary>
            /// The id of the entity to be destroyed.
            /// </summary>
            public int MapEntityId;

            /// <summary>
            /// Initializes a new instance of the <see cref="Response"/> class.
            /// </summary>
            /// <param name="mapEntityId"><inheritdoc cref="MapEntityId" /></param>
            public Response(int mapEntityId)
            {
                this.MapEntityId = mapEntityId;
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response executor for the battle map entity destruction flagging.
        /// </summary>
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// The executor changes no state. The response only signals the flag to whoever listens
            /// for it.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info) { }
        }
    }
}
