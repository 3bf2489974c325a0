/*
 * Answers whether a battle troop may use its unit's troop ability, both from the troop's own state
 * and for a chosen target hex, and builds UI details for an ability. A troop id is resolved
 * through the battle facade to the troop, and its unit reference is looked up in the faction data
 * to get the ability type. The ability manifest then turns that type into a definition.
 * GetDoesMeetRequirementsForAbility combines IsValidForAbility, which checks the troop and the
 * ability category or type, with IsValidTargetForAbility, which checks the target against the
 * ability's targeting mode. Overloads without a position use the troop's current position, while
 * those taking one let callers test a hex the troop hasn't moved to.
 */
using System;
using System.Linq;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Common.Battle
{
    public class TroopAbilityUtility : ITroopAbilityUtility
    {
        private readonly ICommonBattleFacade _facade;
        private readonly IFactionLookup _factionLookup;
        private readonly ITroopAbilityManifest _troopAbilityManifest;
        private readonly SongsOfConquest.Common.Bacterias.IBacteriaLookup _bacteriaLookup;

        public TroopAbilityUtility(
            ICommonBattleFacade facade,
            IFactionLookup factionLookup,
            ITroopAbilityManifest troopAbilityManifest,
            SongsOfConquest.Common.Bacterias.IBacteriaLookup bacteriaLookup)
        {
            _facade = facade;
            _factionLookup = factionLookup;
            _troopAbilityManifest = troopAbilityManifest;
            _bacteriaLookup = bacteriaLookup;
        }

        /// <summary>
        /// Resolves the definition from the troop's unit and checks from the troop's current
        /// position.
        /// </summary>
        public bool GetDoesMeetRequirementsForAbility(int troopId, Vector2Int? targetPosition = null)
        {
            ITroopAbilityDefinition ability = GetAbilityDefinition(troopId);
            IBattleTroopState troop = _facade.Troops.Get(troopId);
            return GetDoesMeetRequirementsForAbility(troop, troop.Position, ability, targetPosition);
        }

        public bool GetDoesMeetRequirementsForAbility(IBattleTroopState troop, Vector2Int position, ITroopAbilityDefinition ability, Vector2Int? targetPosition = null)
        {
            // The troop-state check runs first, so an unavailable or already used ability is
            // rejected before any target lookups.
            if (!IsValidForAbility(troop, ability, position))
            {
                return false;
            }
            if (!IsValidTargetForAbility(troop, position, ability, targetPosition))
            {
                return false;
            }

            return true;
        }

        public bool IsValidForAbility(IBattleTroopState troop, Vector2Int? position)
        {
            return IsValidForAbility(troop, GetAbilityDefinition(troop.Id), position);
        }

        public bool IsValidForAbility(IBattleTroopState troop, ITroopAbilityDefinition ability, Vector2Int? position)
        {
            // The first three checks apply to every ability: the Unavailable placeholder, an
            // ability this troop already activated, and a movement cost above MovesLeft. For
            // example, a cost of 2 with 1 move left fails.
            if (ability.Id == (ushort)TroopAbilityType.Unavailable)
            {
                return false;
            }

            if (troop.HasActivatedAbility)
            {
                return false;
            }

            if (troop.MovesLeft < ability.MovementCost)
            {
                return false;
            }

            // Targeted and multi-target categories pass here, leaving their real checks to
            // IsValidTargetForAbility. Every other category is validated by ability type, and a
            // type with no case falls out of the inner switch to the exception below.
            switch (ability.Category)
            {
                case TroopAbilityCategory.MultiTarget:
                case TroopAbilityCategory.Targeted:
                case TroopAbilityCategory.NonTargeted:
                case TroopAbilityCategory.MultiStageTargeted:
                    return true;

                default:
                    switch ((TroopAbilityType)ability.Id)
                    {
                        case TroopAbilityType.BullRush:
                            {
                                // BullRush needs the hex one step in the team's rush direction
                                // from the troop's current position to be walkable for its team
                                // and reachable by elevation.
                                bool isAttackingTeam = troop.TeamId == _facade.Teams.AttackingTeam.Id;
                                Vector2Int direction = BullRushCommand.GetDirection(isAttackingTeam);
                                Vector2Int targetPosition = troop.Position + direction;
                                return _facade.Level.IsWalkable(troop.TeamId, targetPosition) && _facade.Level.IsTraversableElevation(troop.Position, targetPosition);
                            }
                        case TroopAbilityType.Taunt:
                        case TroopAbilityType.DefensiveStance:
                        case TroopAbilityType.ResupplyArrows:
                        case TroopAbilityType.Decorate:
                            {
                                return true;
                            }
                        case TroopAbilityType.Wait:
                            {
                                return _facade.Commands.CanWait();
                            }
                        case TroopAbilityType.ReadyVolley:
                            {
                                return troop.GetCanAttackRanged();
                            }

                        case TroopAbilityType.EssenceDrain:
                            {
                                // EssenceDrain and TangleShout measure from position when it is
                                // given, so a caller can ask about a hex before the troop moves
                                // there.
                                return CanUseEssenceDrain(troop, position ?? troop.Position);
                            }

                        case TroopAbilityType.TangleShout:
                            {
                                return TangleShoutCommand.HasValidEnemyNearby(troop, position ?? troop.Position, _facade);
                            }
                        case TroopAbilityType.McGuffinLift:
                            {
                                return troop.Stats.Size > 1; // Doesn't make sense for small troops to have this ability.
                            }
                    }

                    throw new InvalidOperationException("No Validation is set for " + ability + ". This needs to be fixed!");
            }
        }

        public bool IsValidTargetForAbility(IBattleTroopState troop, Vector2Int? targetPosition)
        {
            return IsValidTargetForAbility(troop, GetAbilityDefinition(troop.Id), targetPosition);
        }

        public bool IsValidTargetForAbility(IBattleTroopState troop, ITroopAbilityDefinition ability, Vector2Int? targetPosition)
        {
            return IsValidTargetForAbility(troop, troop.Position, ability, targetPosition);
        }

        public bool IsValidTargetForAbility(IBattleTroopState troop, Vector2Int position, ITroopAbilityDefinition ability, Vector2Int? targetPosition)
        {
            // A target given outside the map fails for every targeting mode, while a null target
            // is left to the per-mode checks.
            if (targetPosition.HasValue && !_facade.Level.IsPointWithinMap(targetPosition.Value))
            {
                return false;
            }

            // Decorate needs a target whose GetDecoration value is zero or less, on top of its
            // targeting mode below.
            if (ability.Id == (ushort)SongsOfConquest.TroopAbilityType.Decorate)
            {
                if (!targetPosition.HasValue || _facade.Level.GetDecoration(targetPosition.Value) > 0)
                {
                    return false;
                }
            }

            switch (ability.Targeting)
            {
                case TroopAbilityTargeting.None:
                    {
                        // For untargeted AoE and Directional abilities, a missing target defaults
                        // to the next hex along x: +1 for the attacking team and -1 for the
                        // defender. So an attacker at (4,2) checks (5,2), which must be free and
                        // reachable by elevation. Other untargeted categories always pass.
                        switch (ability.Category)
                        {
                            case TroopAbilityCategory.AoE:
                            case TroopAbilityCategory.Directional:
                                bool isAttackingTeam = troop.TeamId == _facade.Teams.AttackingTeam.Id;
                                targetPosition ??= position + new Vector2Int(isAttackingTeam ? 1 : -1, 0);
                                return 
                                    IsEmptyForAbilityUsage(troop.TeamId, targetPosition.Value) &&
                                    _facade.Level.IsTraversableElevation(position, targetPosition.Value);
                            default:
                                return true;
                        }
                    }

                case TroopAbilityTargeting.AnyHex:
                case TroopAbilityTargeting.AnyHexAndAdjacentHexes:
                case TroopAbilityTargeting.AnyHexAndRadius2:
                    // These modes only need some target, and its content is not checked here.
                    return targetPosition.HasValue;

                case TroopAbilityTargeting.EmptyReachableHex:
                    // pathfinding does not include end hexes that are occupied
                    return
                        targetPosition.HasValue &&
                        IsEmptyForAbilityUsage(troop.TeamId, targetPosition.Value) &&
                        _facade.Level.PointsInPath(troop, position, targetPosition.Value, BattlePathType.Static).GetIsValid();
                // The hex must be free, a direct neighbour of position, and reachable by elevation
                // from it.
                case TroopAbilityTargeting.EmptyAdjacentHex:
                    return
                        targetPosition.HasValue &&
                        IsEmptyForAbilityUsage(troop.TeamId, targetPosition.Value) &&
                        _facade.Level.AreNeighbors(position.ToInt2(), targetPosition.Value.ToInt2()) &&
                        _facade.Level.IsTraversableElevation(position, targetPosition.Value);
                default:
                    // Each new targeting value needs a case here, otherwise validation throws
                    // ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException($"Targeting type {ability.Targeting} not supported. Grab the closest programmer!");
            }
        }

        private bool IsEmptyForAbilityUsage(int teamId, Vector2Int position)
        {
            // A hex is free only when no visible map entity stands on it and it is walkable for
            // the team. Map entities that are not visible in game don't block it.
            return !_facade.MapEntities.All.Any(me => me.Position == position && me.IsVisibleInGame) && _facade.Level.IsWalkable(teamId, position);
        }

        private bool CanUseEssenceDrain(IBattleTroopState troop, Vector2Int position)
        {
            // Essence drain needs a commander wallet not marked AlwaysEmpty and an enemy nearby
            // according to DrainEssenceCommand.
            return !_facade.Commanders.GetForTeam(troop.TeamId).EssenceWallet.AlwaysEmpty &&
                DrainEssenceCommand.HasValidEnemyNearby(troop, position, _facade.Troops);

        }

        public TroopAbilityType GetAbilityTypeForTroop(int troopId)
        {
            IBattleTroopState troop = _facade.Troops.Get(troopId);
            // The ability comes from the unit definition behind the troop's reference, not from
            // state stored on the troop.
            return _factionLookup.GetUnit(troop.Reference).TroopAbility;
        }

        public ITroopAbilityDefinition GetAbilityDefinition(int troopId)
        {
            TroopAbilityType abilityType = GetAbilityTypeForTroop(troopId);
            return _troopAbilityManifest.GetDefinition((ushort)abilityType);
        }

        public ITroopAbilityDefinition GetAbilityDefinition(TroopAbilityType abilityType)
        {
            return _troopAbilityManifest.GetDefinition((ushort)abilityType);
        }

        public TroopAbilityDetails GetDetails(TroopAbilityType abilityType, string hotKey = null)
        {
            ITroopAbilityDefinition ability = GetAbilityDefinition(abilityType);

            // Bacteria details are built with ScalingLevel 1, so the displayed values use that
            // fixed scaling rather than any actual caster's.
            return new TroopAbilityDetails
            {
                HeaderKey = ability.NameKey,
                HotKey = hotKey,
                Description = new DescriptionDetails { DescriptionKey = ability.DescriptionKey },
                MovementCost = ability.MovementCost,
                Bacterias = ability.Bacterias
                    .Select(x => _bacteriaLookup.GetDetails(x.BacteriaType,x.DurationType,x.DurationLength, new Common.Bacterias.BacteriaCasterInformation { ScalingLevel = 1 }))
                    .ToList(),
                Category = ability.Category
            };
        }
    }
}
