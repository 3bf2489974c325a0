namespace SongsOfConquest.Common.Entities.Battle
{
    using Fennelia.Networking;
    using SongsOfConquest.Common.Battle;
    using SongsOfConquest.Common.Battle.Bacterias;
    using SongsOfConquest.Server.Battle;
    using Zenject;

    /// <summary>
    /// Destroys a battle map entity.
    /// </summary>
    public class DestroyBattleMapEntityCommand : ICommandContainer
    {
        /// <summary>
        /// Container for the request to destroy a battle map entity.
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
        /// The request validator for Requests to destroy a battle map entity.
        /// </summary>
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            /// <summary>
            /// The facade that provides access to battle efficiently.
            /// </summary>
            [Inject] private readonly ICommonBattleFacade _battleFacade;

            /// <inheritdoc cref="AbstractCommandRequestValidator{T}.Validate(T,int,ValidationInfo)" />
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Destruction is server-only and requires the entity to still exist, so a
                // duplicate destroy request fails.
                return new ValidationResult(info.isServerCreatedRequest && _battleFacade.MapEntities.Exists(request.MapEntityId));
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response builder for the battle map entity destruction.
        /// </summary>
        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            /// <inheritdoc cref="AbstractBattleCommandResponseBuilder{T}.BuildResponse(T,int)" />
            protected override void BuildResponse(Request request, int clientID)
            {
                // Remove bacterias
                this.Add(new RemoveBattleBacteriasFromOwnerCommand.Request(request.MapEntityId, typeof(IMapEntityState)));

                // Destroy the map entity
                this.AddBattleResponse(new Response(request.MapEntityId));
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response container for the battle map entity destruction.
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
        /// Response executor for the battle map entity destruction.
        /// </summary>
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// The facade that provides access to battle efficiently.
            /// </summary>
            [Inject] private readonly ICommonBattleFacade _battleFacade;

            /// <inheritdoc cref="AbstractCommandResponseExecutor{T}.Execute(T,ExecutorInfo)" />
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The entity state is dropped from the battle map entity collection on every
                // executor.
                _battleFacade.MapEntities.RemoveState(response.MapEntityId);
            }
        }
    }
}
