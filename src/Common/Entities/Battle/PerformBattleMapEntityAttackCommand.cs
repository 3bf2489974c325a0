namespace SongsOfConquest.Common.Entities.Battle
{
    using Fennelia.Networking;
    using SongsOfConquest.Common.Battle;
    using Zenject;

    /// <summary>
    /// Container for a command to perform an attack
    /// </summary>
    public class PerformBattleMapEntityAttackCommand : ICommandContainer
    {
        /// <summary>
        /// Container for the request to attack a battle map entity,
        /// </summary>
        public class Request : ICommandRequest
        {
            /// <summary>
            /// The id of the map entity to attack.
            /// </summary>
            public int MapEntityId;

            /// <inheritdoc cref="IBattleTroopState.Id" />
            public int AttackerId;

            /// <summary>
            /// If the attack is being performed by a splash damage attack.
            /// </summary>
            public bool IsSplashDamage;

            /// <summary>
            /// Initializes a new instance of the <see cref="Request"/> class.
            /// </summary>
            /// <param name="mapEntityId"><inheritdoc cref="MapEntityId" /></param>
            /// <param name="attackerId"><inheritdoc cref="AttackerId" /></param>
            /// <param name="isSplashDamage"><inheritdoc cref="IsSplashDamage" /></param>
            public Request(int mapEntityId, int attackerId, bool isSplashDamage = false)
            {
                this.MapEntityId = mapEntityId;
                this.AttackerId = attackerId;
                this.IsSplashDamage = isSplashDamage;
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// The request validator for Requests to attack a battle map entity.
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
                // A missing or dead attacker fails validation before the target is looked up.
                var attacker         = _facade.Troops.Get(request.AttackerId);
                if (attacker == null || !attacker.GetIsAlive())
                {
                    return Fail();
                }
                // The target must still exist with health above zero, and only server-created
                // attacks are accepted.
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
        /// Response builder for the battle troop entity attack command.
        /// Handles the calculations of the damage result and adds any necessary responses to the collector.
        /// </summary>
        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            /// <summary>
            /// The facade that provides access to battle efficiently.
            /// </summary>
            [Inject]
            private ICommonBattleFacade _battleFacade;

            /// <inheritdoc cref="AbstractBattleCommandResponseBuilder{T}.BuildResponse(T,int)" />
            protected override void BuildResponse(Request request, int clientID)
            {
                var attacker = _battleFacade.Troops.Get(request.AttackerId);

                var mapEntityState = _battleFacade.MapEntities.Get(request.MapEntityId);

                // Damage is computed from the attacker's current position.
                var damageResult = _battleFacade.Troops.CalculateDamage(attacker, attacker.Position, mapEntityState);

                // Splash targets are gathered around the target's position using the primary
                // damage type.
                BattleAttackUtilities.GetSplashTargets(_battleFacade, attacker, mapEntityState.Position, damageResult.Type, out var splashTroopTargets, out var splashMapEntityTargets);


                // The attack is registered, then the attacker's result, then the entity damage.
                // That damage response is what applies HealthLost on execution.
                this.AddBattleResponse(new RegisterTroopAttackCommand.Response(request.AttackerId, AttackTrigger.Player));
                this.AddBattleResponse(new Response(request.AttackerId, damageResult));
                this.AddBattleResponse(new DamageBattleMapEntityCommand.Response(request.MapEntityId, damageResult, request.AttackerId, request.IsSplashDamage));

                // The primary target's destruction is queued before any splash commands.
                if (damageResult.HealthAfter <= 0)
                {
                    this.Add(new DestroyBattleMapEntityCommand.Request(request.MapEntityId));
                }

                // Add all applicable splash damages
                foreach (var troopTarget in splashTroopTargets)
                {
                    // Troop splash commands are added without a condition. For map entities, a
                    // splash command is added only when TryCreateSplashDamage succeeds.
                    this.Add(BattleAttackUtilities.CreateSplashDamage(attacker, troopTarget, damageResult.Type, _battleFacade));
                }

                foreach (var mapEntityTarget in splashMapEntityTargets)
                {
                    if (BattleAttackUtilities.TryCreateSplashDamage(attacker, mapEntityTarget, damageResult.Type, _battleFacade, out var splashAttackCommand))
                    {
                        this.Add(splashAttackCommand);
                    }
                }
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response container for the battle troop attack command.
        /// </summary>
        public class Response : ICommandResponse
        {
            /// <inheritdoc cref="IBattleTroopState.Id" />
            public int AttackerTroopId;

            /// <summary>
            /// All the damage the attacker did.
            /// </summary>
            public DamageResult Damage;

            /// <summary>
            /// Initializes a new instance of the <see cref="Response"/> class.
            /// </summary>
            /// <param name="attackerTroopId"><inheritdoc cref="AttackerTroopId" /></param>
            /// <param name="damage"><inheritdoc cref="Damage" /></param>
            public Response(int attackerTroopId, DamageResult damage)
            {
                this.AttackerTroopId = attackerTroopId;
                this.Damage = damage;
            }
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Response executor for the battle troop attack command.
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
