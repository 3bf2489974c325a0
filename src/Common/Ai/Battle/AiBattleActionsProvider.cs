/*
 * Builds the list of candidate actions that the utility AI scores for one battle troop's turn. For
 * each hex the troop can reach, it adds move-and-attack options against enemy troops and
 * attackable map entities, and an ability option where the ability is affordable and valid there.
 * A plain movement option is added wherever no attack target is counted. A live troop always gets
 * an end-turn option last. Options are taken from a shared pool and reinitialized with
 * consideration providers from Settings, chosen by melee or ranged role. The team's low-aggression
 * flag is read from the blackboard stored by Configure, so Configure must run before options are
 * requested for a live troop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using Fennelia.Networking;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Battle.Options;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle
{
    /// <summary>
    /// Supplies options per troop and receives a blackboard as a knowledge source. The option list
    /// is shared across calls, so one instance serves one request at a time.
    /// </summary>
    public class AiBattleActionsProvider : IAiOptionProvider<IBattleTroopState>, IKnowledgeSource
    {
        /// <summary>
        /// Consideration providers handed to each option kind; FormerlySerializedAs lets values
        /// saved under the listed names load into these fields.
        /// </summary>
        [Serializable]
        public class Settings
        {
            /// <summary>
            /// Also used for ranged troops when they act from a hex they share with a melee target,
            /// and for melee troops' plain moves and ability options.
            /// </summary>
            [FormerlySerializedAs("DefaultMovementConsiderationProvider")]
            [FormerlySerializedAs("DefaultMeleeMovementConsiderationProvider")]
            public EditableConsiderationProvider MeleeMovementConsiderationProvider;

            [FormerlySerializedAs("DefaultRangedMovementConsiderationProvider")]
            public EditableConsiderationProvider RangedMovementConsiderationProvider;

            [FormerlySerializedAs("DefaultMeleeAttackConsiderationProvider")]
            public EditableConsiderationProvider MeleeAttackConsiderationProvider;

            [FormerlySerializedAs("DefaultRangedAttackConsiderationProvider")]
            public EditableConsiderationProvider RangedAttackConsiderationProvider;

            [FormerlySerializedAs("DefaultMeleeAttackEntityConsiderationProvider")]
            public EditableConsiderationProvider MeleeAttackEntityConsiderationProvider;

            [FormerlySerializedAs("DefaultRangeAttackEntityConsiderationProvider")]
            public EditableConsiderationProvider RangeAttackEntityConsiderationProvider;
        }

        /// <summary>
        /// In the entity loop, an entity with this blueprint id marks the node as having an attack
        /// target, which can suppress the plain movement option for that node.
        /// </summary>
        private const int ProjectionTowerBlueprintId = 20;

        /// <summary>
        /// Zenject fills these injected fields after the constructor returns, so the constructor
        /// must not use them.
        /// </summary>
        [Inject] private readonly ICommonBattleFacade _battleFacade;
        [Inject] private readonly ITroopAbilityUtility _troopAbilityUtility;
        [Inject] private readonly IAiPool _aiPool;

        private Settings _settings;
        /// <summary>
        /// Cleared and refilled on every GetOptions call and returned directly, so a caller's
        /// sequence changes on the next call.
        /// </summary>
        private List<IAiOption<IDecisionInput>> _options = new List<IAiOption<IDecisionInput>>();

        public bool IsEnabled { get; } = true;

        /// <summary>
        /// Only stores the settings; all other state comes from injection and Configure.
        /// </summary>
        public AiBattleActionsProvider(Settings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// A dead troop gets an empty sequence with no end-turn option; a live troop gets all move,
        /// attack and ability options followed by end turn.
        /// </summary>
        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(IBattleTroopState troop)
        {
            // Clearing before the alive check keeps a dead troop from receiving the previous
            // troop's options.
            _options.Clear();

            if (!troop.GetIsAlive())
            {
                return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(_options);
            }

            AddOptions(troop);
            AddEndTurnOption();

            return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(_options);
        }

        /// <summary>
        /// Walks every reachable node and decides, per node, which attack, ability and movement
        /// options to add, using flags reset at each node.
        /// </summary>
        private void AddOptions(IBattleTroopState actingTroop)
        {
            TroopAbilityType abilityType =
                (TroopAbilityType) _troopAbilityUtility.GetAbilityDefinition(actingTroop.Id).Id;
            // Sneak is treated as free; any other ability needs its MovementCost still available
            // after reaching the node.
            int abilityCost = abilityType == TroopAbilityType.Sneak
                ? 0
                : _troopAbilityUtility.GetAbilityDefinition(abilityType).MovementCost;
            bool isRanged = actingTroop.GetIsRanged();
            // Gunnery only counts for ranged troops, and reloading only counts with gunnery; a
            // reloading gunnery troop is allowed to melee targets it could otherwise shoot.
            bool hasGunnery = isRanged && actingTroop.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.Gunnery);
            bool isReloading = hasGunnery && actingTroop.Restrictions.Contains(BattleTroopRestriction.Reloading);
            // Decides the sign of lateral movement in the ranged repositioning check below.
            bool isAttacker = _battleFacade.Teams.AttackingTeam.Id == actingTroop.TeamId;


            byte startElevation = _battleFacade.Level.GetElevation(actingTroop.Position);


            // Computed once per call, not per node, because the set of attackable enemies does not
            // depend on the node.
            IBattleTroopState[] enemies = _battleFacade.Troops.All
                .Where(enemy => actingTroop.GetCanAttackOtherTroopAtAll(enemy)).ToArray();

            // Reused for each node and cleared at the start of each iteration.
            List<IBattleTroopState> moveRangedTargets = new List<IBattleTroopState>();
            List<IBattleTroopState> moveMeleeTargets = new List<IBattleTroopState>();

            IMapEntity[] attackableEntities = _battleFacade.Level.AllAttackableMapEntities(actingTroop).ToArray();

            // Default, fully aggressive behaviour: melee options are offered and immobile enemies
            // may be meleed.
            bool shouldTakeDefensivePosition = true;
            bool isBlocking = true;

            // Reads this team's aggression settings from the blackboard stored by Configure.
            IsAggressorBlackboardObject actingTeam = Blackboard.GetObjects<IsAggressorBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == actingTroop.TeamId);

            // Low aggression: if no ally is threatened, the troop only approaches and adds no
            // melee troop options. Otherwise immobile enemies may be meleed only by a troop with
            // reach over 1, or when no ally is ranged or has such reach.
            if (actingTeam.LowAggression)
            {
                ITeamState teamState = _battleFacade.Teams.Get(actingTroop.TeamId);
                bool inEnemyAttackRange = IsInEnemyAttackRange(teamState);
                // If we're not adjacent to anybody just get closer
                if (!inEnemyAttackRange)
                {
                    shouldTakeDefensivePosition = false;
                }

                isBlocking = false;
                if (shouldTakeDefensivePosition)
                {
                    // A reach over 1 lets this troop hit immobile enemies itself.
                    if (actingTroop.Stats.MeleeAttack.Range.GetValue().max > 1)
                        isBlocking = true;
                    else
                    {
                        bool blockerInMyTeam = false;
                        foreach (IBattleTroopState troop in _battleFacade.Troops.GetAllAlliesOf(actingTroop))
                        {
                            if (troop.GetIsRanged() || troop.Stats.MeleeAttack.Range.GetValue().max > 1)
                            {
                                blockerInMyTeam = true;
                                break;
                            }
                        }
                        if (!blockerInMyTeam)
                            isBlocking = true;
                    }
                }
            }

            // The current position can be among these nodes; the checks against
            // actingTroop.Position below handle that case.
            foreach (PathNode point in _battleFacade.Level.PointsWithinReach(actingTroop, actingTroop.Position,
                actingTroop.MovesLeft, BattlePathType.Default))
            {
                bool hasCloseTarget = false;
                bool hasAttackTarget = false;
                bool hasAbility = false;

                Vector2Int nodePos = point.point.ToVector2Int();

                // For example, 5 moves left and a floored travel cost of 3 leave 2, enough for an
                // ability costing 2 but not 3.
                int movementAfterMoving = (int) (actingTroop.MovesLeft - point.flooredTravelCost);

                moveRangedTargets.Clear();
                moveMeleeTargets.Clear();

                foreach (IBattleTroopState enemy in enemies)
                {
                    // An enemy with zero movement is treated as immobile, and melee against it
                    // depends on isBlocking.
                    bool isBlocter = enemy.Stats.Movement.GetValue() == 0;
                    switch (_battleFacade.Troops.GetDamageType(actingTroop, nodePos, enemy))
                    {
                        // Skipped when the troop could already shoot this enemy from where it
                        // stands, unless it is a reloading gunnery troop. It is also skipped when
                        // the enemy is immobile and blocking is off; && binds tighter than ||.
                        case DamageType.Melee:
                            // dont attack if I cant actually get to it or may aswell melee it
                            if (_battleFacade.Troops.GetDamageType(actingTroop, actingTroop.Position, enemy) ==
                                DamageType.Ranged &&
                                !(hasGunnery && isReloading) || isBlocter && !isBlocking)
                                continue;
                            moveMeleeTargets.Add(enemy);
                            hasCloseTarget = true;
                            hasAttackTarget = true;
                            break;
                        // A gunnery troop's ranged targets do not count as attack targets, so a
                        // plain movement option can still be added for that node.
                        case DamageType.Ranged:
                            moveRangedTargets.Add(enemy);
                            hasCloseTarget = true;
                            if (!hasGunnery)
                                hasAttackTarget = true;
                            break;
                    }
                }

                // The ability is considered only if the moves left after reaching the node cover
                // its cost.
                if (abilityCost <= movementAfterMoving)
                {
                    hasAbility = MaybeAddAbilityOption(actingTroop, nodePos, abilityType, moveMeleeTargets);
                    // An ability that reports itself as always good counts as an attack target and
                    // so suppresses the plain move here.
                    hasAttackTarget |= hasAbility;
                }

                if (moveRangedTargets.Count > 0)
                {
                    foreach (IBattleTroopState tarTroop in moveRangedTargets)
                    {
                        BattleMoveAndRangedAttackOption option = _aiPool.Option.Take<BattleMoveAndRangedAttackOption>();
                        option.Reinitialize(actingTroop, tarTroop, nodePos,
                            _settings.RangedMovementConsiderationProvider,
                            _settings.RangedAttackConsiderationProvider);
                        _options.Add(option);
                    }
                }

                // Without a defensive position, melee troop options are dropped for this node and
                // map entities are considered instead. Entities are also considered when no melee
                // troop target exists.
                if (moveMeleeTargets.Count > 0 && shouldTakeDefensivePosition)
                {
                    foreach (IBattleTroopState tarTroop in moveMeleeTargets)
                    {
                        BattleMoveAndMeleeAttackOption option = _aiPool.Option.Take<BattleMoveAndMeleeAttackOption>();
                        option.Reinitialize(actingTroop, tarTroop, nodePos,
                            _settings.MeleeMovementConsiderationProvider,
                            _settings.MeleeAttackConsiderationProvider);
                        _options.Add(option);
                    }
                }
                else
                {
                    foreach (IMapEntity tarEntity in attackableEntities)
                    {
                        if (tarEntity.BlueprintId == ProjectionTowerBlueprintId)
                        {
                            hasAttackTarget = true;
                        }
                        // The damage type from the node decides whether the entity gets a ranged
                        // option, a melee option or none.
                        DamageType dmgType = _battleFacade.Troops.GetDamageType(actingTroop, nodePos, tarEntity);
                        if (dmgType == DamageType.Ranged)
                        {
                            BattleMoveAndRangedAttackEntityOption option =
                                _aiPool.Option.Take<BattleMoveAndRangedAttackEntityOption>();
                            option.Reinitialize(actingTroop, nodePos, tarEntity,
                                _settings.RangedMovementConsiderationProvider,
                                _settings.RangeAttackEntityConsiderationProvider);
                            _options.Add(option);
                        }
                        else if (dmgType == DamageType.Melee)
                        {
                            BattleMoveAndMeleeAttackEntityOption option =
                                _aiPool.Option.Take<BattleMoveAndMeleeAttackEntityOption>();
                            option.Reinitialize(actingTroop, tarEntity, nodePos,
                                _settings.MeleeMovementConsiderationProvider,
                                _settings.MeleeAttackEntityConsiderationProvider);
                            _options.Add(option);
                        }
                    }
                }

                // A ranged troop whose attack target comes only from an ability or an entity,
                // moving away from its start, gets a plain move too if it gains height or stays
                // level on raised ground while advancing. For example, an attacker at x=3,
                // elevation 0, moving to x=5, elevation 1 gives 1 + 2 = 3 > 0, so a movement
                // option is added.
                if (hasAttackTarget && !hasCloseTarget && isRanged && nodePos != actingTroop.Position)
                {
                    int heightDifferenceAfterMove = _battleFacade.Level.GetElevation(nodePos) - startElevation;

                    if ((heightDifferenceAfterMove > 0) || (heightDifferenceAfterMove == 0 && startElevation > 0))
                    {
                        // Lateral progress is positive toward higher x for the attacking team and
                        // toward lower x for the defending team.
                        int lateralMovementAfterMoving = isAttacker
                            ? nodePos.x - actingTroop.Position.x
                            : actingTroop.Position.x - nodePos.x;

                        if ((heightDifferenceAfterMove + lateralMovementAfterMoving) > 0)
                        {
                            hasAttackTarget = false;
                        }
                    }
                }

                // When staying in place, a movement option is still added unless an always-good
                // ability was offered there.
                if (hasAttackTarget && !hasAbility && nodePos == actingTroop.Position)
                {
                    hasAttackTarget = false;
                }

                if (!hasAttackTarget)
                {
                    BattleMovementOption option = _aiPool.Option.Take<BattleMovementOption>();
                    option.Reinitialize(actingTroop, nodePos,
                        isRanged
                            ? _settings.RangedMovementConsiderationProvider
                            : _settings.MeleeMovementConsiderationProvider);
                    _options.Add(option);
                }
            }
        }

        
        /// <summary>
        /// Checks every ally against every enemy of the team. A ranged enemy counts if the straight
        /// distance is within its max range; a melee enemy counts if its path length fits its
        /// movement plus reach. Returns true at the first pair whose previewed minimum damage is
        /// positive.
        /// </summary>
        private bool IsInEnemyAttackRange(ITeamState teamState)
        {
            foreach (IBattleTroopState allies in _battleFacade.Troops.GetAllAlliesOf(teamState.Id))
            {
                foreach (IBattleTroopState enemy in _battleFacade.Troops.GetAllEnemiesOf(teamState.Id))
                {
                    int travelDist = 0;
                    int attackingRange = 0;
                    DamageType damageType = DamageType.Invalid;
                    if (enemy.GetIsRanged()) // Ranged enemy
                    {
                        travelDist = _battleFacade.Level.Distance(enemy.Position, allies.Position);
                        attackingRange = enemy.Stats.RangedAttack.Range.GetValue().max;
                        damageType = DamageType.Ranged;
                    }
                    else // Melee enemy
                    {
                        // Melee reach is judged by the actual path, so an enemy with no valid path
                        // to the ally is skipped.
                        PathNode[] path = _battleFacade.Level.PointsInPath(enemy, enemy.Position, allies.Position,
                            BattlePathType.Default);
                        if (!path.GetIsValid())
                        {
                            continue;
                        }

                        // The path includes the start node. For example, 6 nodes mean 5 steps,
                        // which fits an enemy with movement 4 and reach 1.
                        travelDist = path.Length - 1;
                        int movementSpeed = enemy.Stats.Movement.GetValue(); // Moves Per round
                        int legalMovement = enemy.Stats.MeleeAttack.Range.GetValue().max;
                        attackingRange = movementSpeed + legalMovement;
                        damageType = DamageType.Melee;
                    }

                    if (travelDist <= attackingRange)
                    {
                        // Being in range is not enough; the attack preview must show damage above
                        // zero.
                        float minDmg = _battleFacade.Troops.GetAttackPreview(enemy, allies, damageType)
                            .DamageRange
                            .min;
                        if (minDmg > 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Always the last option added for a live troop, so the AI can pass the turn.
        /// </summary>
        private void AddEndTurnOption()
        {
            BattleEndTurnOption option = _aiPool.Option.Take<BattleEndTurnOption>();
            option.Reinitialize();
            _options.Add(option);
        }

        /// <summary>
        /// Adds at most one ability option for the node and returns its AlwaysGood flag. Returns
        /// false when the ability is invalid at the position, is filtered out by the rules below,
        /// or has no case here.
        /// </summary>
        private bool MaybeAddAbilityOption(IBattleTroopState troop, Vector2Int position,
            TroopAbilityType abilityType, List<IBattleTroopState> enemyMeleeTargets)
        {
            if (!_troopAbilityUtility.IsValidForAbility(troop, position))
            {
                return false;
            }

            AbstractTroopAbilityOption option;
            switch (abilityType)
            {
                // Not offered at a node where melee targets are available.
                case TroopAbilityType.Aim: // Aim
                    if (enemyMeleeTargets.Count > 0)
                    {
                        return false;
                    }

                    option = _aiPool.Option.Take<TroopAbilityAimOption>();
                    break;
                case TroopAbilityType.AureliaEternal: // Aurelia's Eternal
                    option = _aiPool.Option.Take<TroopAbilityAureliaEternalOption>();
                    break;
                case TroopAbilityType.Bombard: // Bombard
                    option = _aiPool.Option.Take<TroopAbilityBombardOption>();
                    break;
                // Allowed when staying in place or when the move changes row; a move along the
                // same row is rejected.
                case TroopAbilityType.BullRush: // Bull Rush
                    if (position != troop.Position)
                    {
                        if (position.y == troop.Position.y)
                        {
                            return false;
                        }
                    }

                    option = _aiPool.Option.Take<TroopAbilityBullRushOption>();
                    break;
                // Only offered without moving.
                case TroopAbilityType.Burrow: // Burrow
                    if (position != troop.Position)
                    {
                        return false;
                    }

                    option = _aiPool.Option.Take<TroopAbilityBurrowOption>();
                    break;
                case TroopAbilityType.ChargeEssence: // Charge Essence
                    option = _aiPool.Option.Take<TroopAbilityChargeEssenceOption>();
                    break;
                case TroopAbilityType.Defend: // Defend
                    option = _aiPool.Option.Take<TroopAbilityDefendOption>();
                    break;
                case TroopAbilityType.DrainEssence: // Drain Essence
                    option = _aiPool.Option.Take<TroopAbilityDrainEssenceOption>();
                    break;
                case TroopAbilityType.FaeyFire: // Fae Fire
                    option = _aiPool.Option.Take<TroopAbilityFaeyFireOption>();
                    break;
                case TroopAbilityType.FearNoFoe: // Fear No Foe
                    option = _aiPool.Option.Take<TroopAbilityFearNoFoeOption>();
                    break;
                case TroopAbilityType.HerAimWasTrue: // Her Aim Was True
                    option = _aiPool.Option.Take<TroopAbilityHerAimWasTrueOption>();
                    break;
                case TroopAbilityType.Hype: // Hype
                    option = _aiPool.Option.Take<TroopAbilityHypeOption>();
                    break;
                case TroopAbilityType.Inspire: // Inspire
                {
                    // Needs an ally adjacent to the node the troop would occupy.
                    if (!HasFriendlyNeighbour(troop, position))
                    {
                        return false;
                    }

                    option = _aiPool.Option.Take<TroopAbilityInspireOption>();
                    break;
                }
                case TroopAbilityType.JigOfJugs: // Jig Of Jugs
                    option = _aiPool.Option.Take<TroopAbilityJigOfJugsOption>();
                    break;
                case TroopAbilityType.MagicImmunity: // Magic Immunity
                    option = _aiPool.Option.Take<TroopAbilityMagicImmunityOption>();
                    break;
                case TroopAbilityType.Overwatch: // Overwatch
                    option = _aiPool.Option.Take<TroopAbilityOverwatchOption>();
                    break;
                case TroopAbilityType.Protect:
                {
                    // Same adjacency rule as Inspire.
                    if (!HasFriendlyNeighbour(troop, position))
                    {
                        return false;
                    }

                    option = _aiPool.Option.Take<TroopAbilityProtectOption>();
                    break;
                }
                case TroopAbilityType.SacrificeBones: // Sacrifice Bones
                    option = _aiPool.Option.Take<TroopAbilitySacrificeBonesOption>();
                    break;
                case TroopAbilityType.SmokeBomb: // Smoke Bomb
                    option = _aiPool.Option.Take<TroopAbilitySmokeBombOption>();
                    break;
                case TroopAbilityType.Spearwall: // Spearwall
                    // Not offered at a node where melee targets are available, as with Aim.
                    if (enemyMeleeTargets.Count > 0)
                    {
                        return false;
                    }

                    option = _aiPool.Option.Take<TroopAbilitySpearwallOption>();
                    break;
                case TroopAbilityType.StoutheartShallStand: // Stoutheart Shall Stand!
                    option = _aiPool.Option.Take<TroopAbilityStoutheartShallStandOption>();
                    break;
                case TroopAbilityType.TangleShout: // Tangle Shout
                    option = _aiPool.Option.Take<TroopAbilityTangleShoutOption>();
                    break;
                case TroopAbilityType.TheCoinInMyHand: // The Coin In My Hand
                    option = _aiPool.Option.Take<TroopAbilityTheCoinInMyHandOption>();
                    break;
                case TroopAbilityType.TheDragonsRoar: // The Dragon's Roar
                    option = _aiPool.Option.Take<TroopAbilityTheDragonsRoarOption>();
                    break;
                case TroopAbilityType.Wait: // Wait
                    // Only offered before the troop has taken any moves this turn.
                    if (troop.MovesTaken > 0)
                    {
                        return false;
                    }

                    option = _aiPool.Option.Take<TroopAbilityWaitOption>();
                    break;
                // Ability types without a case here add no option.
                default:
                    return false;
            }

            // set up melee movement when but with a ranged troop in the same hex as a melee enemy
            EditableConsiderationProvider movementConsideration = troop.GetIsRanged()
                ? _settings.RangedMovementConsiderationProvider
                : _settings.MeleeMovementConsiderationProvider;
            if (troop.GetIsRanged() && position == troop.Position && enemyMeleeTargets.Count > 0)
            {
                movementConsideration = _settings.MeleeMovementConsiderationProvider;
            }

            // The option is tied to this node, so each valid reachable node can carry its own
            // ability option.
            option.Reinitialize(troop, position, movementConsideration);
            _options.Add(option);
            return option.AlwaysGood;
        }

        /// <summary>
        /// Adjacency is judged at the node the troop would stand on, not at its current position.
        /// </summary>
        private bool HasFriendlyNeighbour(IBattleTroopState troop, Vector2Int position)
        {
            return _battleFacade.Troops.GetAllAlliesOf(troop)
                .Any(friend => _battleFacade.Level.AreNeighbors(position.ToInt2(), friend.Position.ToInt2()));
        }
        
        private IBlackboard Blackboard { get; set; }

        /// <summary>
        /// Stores the blackboard that AddOptions reads; it has to be set before a live troop's
        /// options are built.
        /// </summary>
        public void Configure(IBlackboard blackboard)
        {
            Blackboard = blackboard;
        }
    }
}
