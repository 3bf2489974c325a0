namespace SongsOfConquest.Common.Entities.Battle
{
    using Fennelia.Networking;
    using SongsOfConquest.Common.Battle;
    using SongsOfConquest.Common.Battle.Bacterias;
    using SongsOfConquest.Common.Bacterias;
    using SongsOfConquest.Common.Map;
    using SongsOfConquest.Server.Battle;
    using SongsOfConquest.Server.Bacterias;
    using UnityEngine;
    using Zenject;

    /// <summary>
    /// Creates a battle map entity from the blueprint.
    /// Can be used to create any kind of MapEntity by just adding the corresponding blueprint.
    /// </summary>
    public class CreateBattleMapEntityCommand : ICommandContainer
    {
        /// <summary>
        /// Container for the creation request of the battle map entity.
        /// </summary>
        public class Request : ICommandRequest
        {
            /// <inheritdoc cref="IMapEntityBlueprint.Id" />
            public ushort BlueprintId;

            /// <inheritdoc cref="IMapEntity.Position" />
            public Vector2Int Position;

            /// <summary>
            /// The level to create the entity's bacterias at.
            /// </summary>
            public int BacteriaScalingLevel;

            /// <summary>
            /// The team to set as the owning team of the entity.
            /// </summary>
            public int OwningTeamId;

            /// <summary>
            /// Initializes a new instance of the <see cref="Request"/> class.
            /// </summary>
            /// <param name="blueprintId"><inheritdoc cref="IMapEntityBlueprint.Id" path="/summary"/></param>
            /// <param name="position"><inheritdoc cref="IMapEntity.Position" path="/summary"/></param>
            /// <param name="bacteriaScalingLevel"><inheritdoc cref="BacteriaScalingLevel" path="/summary"/></param>
            /// <param name="owningTeamId"><inheritdoc cref="OwningTeamId" path="/summary"/></param>
            public Request(ushort blueprintId, Vector2Int position, int bacteriaScalingLevel, int owningTeamId)
            {
                // The request only carries creation parameters. The id and component state are
                // produced server-side in the builder.
                this.BlueprintId = blueprintId;
                this.Position = position;
                this.BacteriaScalingLevel = bacteriaScalingLevel;
                this.OwningTeamId = owningTeamId;
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// The request validator for Requests to create a battle map entity.
        /// </summary>
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            // --------------------------------------------------------------------------------
            /// <inheritdoc cref="AbstractCommandRequestValidator{T}.Validate(T,int,ValidationInfo)" />
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Only requests created by the server pass. Clients can never spawn battle
                // entities directly.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response builder for the battle map entity creation.
        /// </summary>
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            /// <summary>
            /// Used to create states for bacterias.
            /// </summary>
            [Inject] private readonly IServerBattleFacade _battleFacade;

            /// <summary>
            /// Used to get information about bacterias.
            /// </summary>
            [Inject] private readonly IBacteriaLookup _bacteriaLookup;

            // --------------------------------------------------------------------------------
            /// <inheritdoc cref="AbstractCommandResponseBuilder{T}.Build(T,int)" />
            protected override void Build(Request request, int clientID)
            {
                // Create the state for the map entity
                var state = _battleFacade.MapEntities.CreateState(new MapEntityFormat((byte)request.Position.x, (byte)request.Position.y, request.BlueprintId, null, string.Empty), _battleFacade, request.BacteriaScalingLevel);

                // Check for spell power scaling
                for (var i = 0; i < state.Bacterias.Count; i++)
                {
                    // Aura effects take their caster scaling from the current commander unless the
                    // bacteria opts out of spell power.
                    var bacteriaInformation = _bacteriaLookup.GetInformation(state.Bacterias[i].BacteriaType);
                    if (bacteriaInformation.CustomEffectData.CustomEffect == GenericBacteriaCustomEffect.Aura && !bacteriaInformation.CustomEffectData.IsNotAffectedBySpellPower)
                    {
                        // The level and spell power are captured when the entity is created, so
                        // later changes to the commander do not alter the aura.
                        state.Bacterias[i].CasterInformation = new BacteriaCasterInformation
                        {
                            ScalingLevel = _battleFacade.Commanders.Current.Level,
                            SpellDamagePowerPercent = _battleFacade.Commanders.Current.Stats.SpellDamagePowerPercent.GetValue()
                        };
                    }
                }

                // If the entity is claimable, set the claiming team to the desired team
                var claimableComponent = state.GetComponentData<BattleClaimableComponentOverridableData>();
                // Only entities that have a battle claimable component get an owning team. For
                // other entities OwningTeamId is ignored.
                if (claimableComponent != null)
                {
                    claimableComponent.ClaimedTeamId = request.OwningTeamId;
                }

                // Create the entity
                this.Add(new Response((MapEntityState)state));
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response container for the battle map entity creation.
        /// </summary>
        public class Response : ICommandResponse
        {
            /// <inheritdoc cref="IMapEntity" path="/summary"/>
            public MapEntityState State;

            /// <summary>
            /// Initializes a new instance of the <see cref="Response"/> class.
            /// </summary>
            /// <param name="state"><inheritdoc cref="IMapEntity" path="/summary"/></param>
            public Response(MapEntityState state)
            {
                // The full state travels in the response, so executors add the exact state the
                // server built.
                this.State = state;
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response executor for the battle map entity creation.
        /// </summary>
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// Used to add the entity.
            /// </summary>
            [Inject]
            private readonly ICommonBattleFacade _battleFacade;

            // --------------------------------------------------------------------------------
            /// <inheritdoc cref="AbstractCommandResponseExecutor{T}.Execute(T,ExecutorInfo)" />
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Add the entity
                _battleFacade.MapEntities.AddState(response.State);
            }
        }
    }
}
