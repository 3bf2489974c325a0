namespace SongsOfConquest.Common.Entities.Battle
{
    using System;
    using Fennelia.Networking;
    using SongsOfConquest.Common.Battle;
    using SongsOfConquest.Common.Map;
    using SongsOfConquest.Server.Battle;
    using UnityEngine;
    using Zenject;

    /// <summary>
    /// Container for managing interaction result commands.
    /// </summary>
    public class SendBattleInteractionResultCommand : ICommandContainer
    {
        /// <summary>
        /// Container for a request to send an interaction result.
        /// </summary>
        public class Request : ICommandRequest
        {
            /// <summary>
            /// The troop that is responsible for this interaction.
            /// </summary>
            public int InteractorId;

            /// <summary>
            /// The point on the map that this interaction happened.
            /// </summary>
            public Vector2Int InteractionPoint;

            /// <summary>
            /// A string that contains the component type information.
            /// </summary>
            public string ComponentTypeName;

            /// <summary>
            /// A json string that contains the result.
            /// </summary>
            public string ResultJson;

            /// <summary>
            /// Initializes a new instance of the <see cref="Request"/> class.
            /// </summary>
            /// <param name="interactorId"><inheritdoc cref="InteractorId" /></param>
            /// <param name="interactionPoint"><inheritdoc cref="InteractionPoint" /></param>
            /// <param name="componentType">The type of the component sending the result.</param>
            /// <param name="resultJson"><inheritdoc cref="ResultJson" /></param>
            public Request(int interactorId, Vector2Int interactionPoint, Type componentType, string resultJson)
            {
                this.InteractorId = interactorId;
                this.InteractionPoint = interactionPoint;
                // The assembly-qualified name lets Type.GetType resolve the component type again
                // on the server.
                this.ComponentTypeName = componentType.AssemblyQualifiedName;
                this.ResultJson = resultJson;
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// The request validator for Requests to send an interaction result.
        /// </summary>
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            /// <summary>
            /// The facade that provides access to battle efficiently.
            /// </summary>
            [Inject] private ICommonBattleFacade _battleFacade;

            /// <inheritdoc cref="AbstractCommandRequestValidator{T}.Validate(T,int,ValidationInfo)" />
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // The point and entity are resolved for the current team, so interactions only
                // pass on the acting team's turn.
                var hasInteractionPoint = _battleFacade.MapEntities.IsInteractionPoint(_battleFacade.Teams.Current.Id, request.InteractionPoint);
                var entity = _battleFacade.MapEntities.GetAt(_battleFacade.Teams.Current.Id, request.InteractionPoint);
                var result = new ValidationResult(
                    hasInteractionPoint                               &&
                    entity.HasComponent(Type.GetType(request.ComponentTypeName)) &&
                    entity.CanInteract(request.InteractorId, true)    &&
                    ValidateTroop(request.InteractorId)               &&
                    (info.isServerCreatedRequest || _battleFacade.Teams.GetContainsClient(_battleFacade.Teams.Current.Id, clientID)));
                return result;
            }

            /// <summary>
            ///  Validate the troop on the battle level in this interaction.
            /// </summary>
            /// <param name="troopId">The troop to validate.</param>
            /// <returns>Whether the interactor is valid.</returns>
            private bool ValidateTroop(int troopId)
            {
                // The interacting troop must belong to the current team.
                return _battleFacade.Troops.Get(troopId).TeamId == _battleFacade.Teams.Current.Id;
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response builder for the map entity interaction result command.
        /// Handles properly interpreting the result and adding any necessary responses to the collector
        /// </summary>
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            /// <summary>
            /// The facade that provides access to battle efficiently.
            /// </summary>
            [Inject] private readonly IServerBattleFacade _battleFacade;

            /// <summary>
            /// Used to deserialize the result.
            /// </summary>
            [Inject] private readonly IObjectSerializer _serializer;

            /// <inheritdoc cref="AbstractCommandResponseBuilder{T}.Build(T,int)" />
            protected override void Build(Request request, int clientID)
            {
                var entity = _battleFacade.MapEntities.GetAt(_battleFacade.Teams.Current.Id, request.InteractionPoint);
                // The empty response is added before the component handles the result, so it comes
                // before anything that component adds.
                this.Add(new Response());
                var component = entity.GetComponent(Type.GetType(request.ComponentTypeName)) as IServerMapEntityComponent;
                // The result is deserialized as the interface, so the serializer must preserve the
                // concrete type.
                var result = _serializer.Deserialize<IMapEntityResult>(request.ResultJson);
                component.HandleInteractResult(request.InteractorId, result);
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response container for an interaction result command.
        /// </summary>
        public class Response : ICommandResponse
        {
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response executor for an interaction result command.
        /// </summary>
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <inheritdoc cref="AbstractCommandResponseExecutor{T}.Execute(T,ExecutorInfo)" />
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
