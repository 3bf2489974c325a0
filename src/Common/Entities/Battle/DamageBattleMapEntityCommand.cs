namespace SongsOfConquest.Common.Entities.Battle
{
    using System;
    using Fennelia.Networking;
    using SongsOfConquest.Common.Battle;
    using SongsOfConquest.Server.Battle;
    using Zenject;

    /// <summary>
    /// Damages a battle map entity
    /// </summary>
    public class DamageBattleMapEntityCommand : ICommandContainer
    {
        /// <summary>
        /// Container for the battle map entity damage request.
        /// </summary>
        public class Request : ICommandRequest
        {
            /// <inheritdoc cref="IMapEntityState.Id" />
            public int MapEntityId;

            /// <summary>
            /// The base damage to be applied to the entity.
            /// </summary>
            public int Damage;

            /// <summary>
            /// The entity that dealt the damage.
            /// </summary>
            public int AttackerId;

            /// <summary>
            /// The damage type of the attack.
            /// </summary>
            public DamageType DamageType;

            /// <summary>
            /// Whether this damage is from a splash attack.
            /// </summary>
            public bool IsSplashDamage;

            /// <summary>
            /// Initializes a new instance of the <see cref="Request"/> class.
            /// </summary>
            /// <param name="mapEntityId"><inheritdoc cref="MapEntityId" /></param>
            /// <param name="damage"><inheritdoc cref="Damage" /></param>
            /// <param name="attackerId"><inheritdoc cref="AttackerId" /></param>
            /// <param name="damageType"><inheritdoc cref="DamageType" /></param>
            /// <param name="isSplashDamage"><inheritdoc cref="IsSplashDamage" /></param>
            public Request(int mapEntityId, int damage, int attackerId, DamageType damageType, bool isSplashDamage = false)
            {
                this.MapEntityId = mapEntityId;
                this.Damage = damage;
                this.AttackerId = attackerId;
                this.DamageType = damageType;
                this.IsSplashDamage = isSplashDamage;
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// The request validator for Requests to damage a battle map entity.
        /// </summary>
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            /// <summary>
            /// The facade that provides access to battle efficiently.
            /// </summary>
            [Inject] private ICommonBattleFacade _facade;

            /// <inheritdoc cref="AbstractCommandRequestValidator{T}.Validate(T,int,ValidationInfo)" />
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Damage needs a live target that has health. A missing, dead or health-less
                // entity fails validation.
                var mapEntityState = _facade.MapEntities.Get(request.MapEntityId);
                var result = new ValidationResult(
                    info.isServerCreatedRequest   &&
                    mapEntityState != null        &&
                    mapEntityState.TryGetComponent<IHealthComponent>(out var healthComponent) &&
                    healthComponent.HealthLeft > 0);
                return result;
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response builder for the battle map entity damage command.
        /// Handles the calculations of the damage result and adds any necessary responses to the collector.
        /// </summary>
        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            /// <summary>
            /// The facade that provides access to battle efficiently.
            /// </summary>
            [Inject] private ICommonBattleFacade _facade;

            /// <inheritdoc cref="AbstractBattleCommandResponseBuilder{T}.BuildResponse(T,int)" />
            protected override void BuildResponse(Request request, int clientID)
            {
                // The validator already confirmed the entity exists with health, so no null checks
                // are made here.
                var healthComponent = _facade.MapEntities.Get(request.MapEntityId).GetComponent<IHealthComponent>();
                // A health buff of 1 means map entities get no buff multiplier on their health.
                var result = BattleCalculator.GenerateDamageResult(
                    health: healthComponent.HealthLeft,
                    maxHealth: healthComponent.MaxHealth.GetValue(),
                    size: 1,
                    damage: request.Damage);

                result.StateId = request.MapEntityId;
                result.Type = request.DamageType;

                this.AddBattleResponse(new Response(request.MapEntityId, result, request.AttackerId, request.IsSplashDamage));

                // Destruction is queued as a separate command after the damage response, so
                // clients first see the damage and then the removal.
                if (result.HealthAfter <= 0)
                {
                    this.Add(new DestroyBattleMapEntityCommand.Request(request.MapEntityId));
                }
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response container for the battle map entity damage command.
        /// </summary>
        public class Response : ICommandResponse
        {
            /// <inheritdoc cref="IMapEntityState.Id" />
            public int MapEntityId;

            /// <summary>
            /// The entity that dealt the damage.
            /// </summary>
            public int AttackerId;

            /// <summary>
            /// The result of the damage dealt.
            /// </summary>
            public DamageResult Damage;

            /// <summary>
            /// Whether this damage was from a splash attack.
            /// </summary>
            public bool IsSplashDamage;

            /// <summary>
            /// Initializes a new instance of the <see cref="Response"/> class.
            /// </summary>
            /// <param name="mapEntityId"><inheritdoc cref="MapEntityId" /></param>
            /// <param name="damage"><inheritdoc cref="Damage" /></param>
            /// <param name="attackerId"><inheritdoc cref="AttackerId" /></param>
            /// <param name="isSplashDamage"><inheritdoc cref="IsSplashDamage" /></param>
            public Response(int mapEntityId, DamageResult damage, int attackerId, bool isSplashDamage = false)
            {
                this.MapEntityId = mapEntityId;
                this.Damage = damage;
                this.AttackerId = attackerId;
                this.IsSplashDamage = isSplashDamage;
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response executor for the battle map entity damage command.
        /// </summary>
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// The facade that provides access to battle efficiently.
            /// </summary>
            [Inject] private ICommonBattleFacade _facade;

            /// <inheritdoc cref="AbstractCommandResponseExecutor{T}.Execute(T,ExecutorInfo)" />
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Damage is applied by raising HealthLost, so health left is derived as max health
                // minus loss.
                _facade.MapEntities.Get(response.MapEntityId).GetComponent<IHealthComponent>().HealthLost += response.Damage.Damage;
            }
        }
    }
}
