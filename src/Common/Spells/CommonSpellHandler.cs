/*
 * Decides whether the current battle commander may cast a spell at chosen tile points, and works
 * out which troops, commanders, map entities or tiles the spell would hit. CanCast checks essence
 * cost, target-point presence and an active troop, then sends the request to a validator picked by
 * the tier's effect type (add bacteria, teleport or summon). It then requires GetTargetsForSpell
 * to yield at least one target. GetTargetsForSpell switches on the same effect type to build
 * SpellTargetDefinition lists, expanding each point by a relative tile pattern or a circle. Every
 * lookup reads the battle facade's current commander, team and troop, so results depend on whose
 * turn it is when called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.AtmosphereNS;
using Fennelia.Cartography;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Spells
{
    /// <summary>
    /// Keeps no mutable state of its own; every query reads the injected battle facade, spell
    /// manifest and cartography converter at call time. The fields are protected so derived
    /// handlers reach the same services.
    /// </summary>
    public class CommonSpellHandler : ICommonSpellHandler
    {
        protected readonly ICommonBattleFacade _battleFacade;
        protected readonly ISpellManifest _manifest;
        protected readonly ICartographyConverter _converter;

        public CommonSpellHandler(ICommonBattleFacade battleFacade, ISpellManifest manifest,
            ICartographyConverter converter)
        {
            _battleFacade = battleFacade;
            _manifest = manifest;
            _converter = converter;
        }

        /// <summary>
        /// Single-point overload: wraps the point in a one-element list and leaves ignoreCost
        /// false, so cost is always checked on this path.
        /// </summary>
        public bool CanCast(SpellTypes spellType, Vector2Int targetPoint)
        {
            var points = new List<Vector2Int>() { targetPoint };
            return CanCast(spellType, points);
        }

        /// <summary>
        /// Returns false only for the listed group or commander target types, where the caster does
        /// not pick a tile. Every other target type, including Empty, Tiles, TilesInCircle and the
        /// single-troop types, returns true.
        /// </summary>
        private bool RequireTargetPoints(SpellTargetType targetType)
        {
            bool requireTargetPoints = true;
            switch (targetType)
            {
                case SpellTargetType.AllFriendlies:
                case SpellTargetType.AllEnemies:
                case SpellTargetType.AllRangedFriendlies:
                case SpellTargetType.AllRangedEnemies:
                case SpellTargetType.AllWithBacteriaType:
                case SpellTargetType.FriendlyCommander:
                case SpellTargetType.EnemyCommander:
                case SpellTargetType.AllTroops:
                case SpellTargetType.EveryTile:
                    requireTargetPoints = false;
                    break;
            }

            return requireTargetPoints;
        }

        /// <summary>
        /// Checks run in a fixed order: essence cost (unless ignoreCost), presence of target
        /// points, an active troop, effect-specific validation, and finally a non-empty target
        /// list. The first failing check returns false. The tier used is the highest one the
        /// current commander has available, so the same spell can pass or fail for different
        /// commanders.
        /// </summary>
        public bool CanCast(SpellTypes spellType, List<Vector2Int> targetPoints, bool ignoreCost = false)
        {
            var commander = _battleFacade.Commanders.Current;
            var spellDefinition = _manifest.GetDefinition((ushort)spellType);
            var spellTier = spellDefinition.GetHighestAvailableTier(commander);

            // ignoreCost skips only the wallet check; every target rule still applies.
            if (!ignoreCost && !commander.EssenceWallet.CanAffordToCast(spellDefinition))
            {
                return false;
            }

            // For group target types an empty point list is allowed here. The validators must then
            // cope with zero points.
            bool requireTargetPoints = RequireTargetPoints(spellTier.Target);
            if (requireTargetPoints && targetPoints.Count == 0)
            {
                return false;
            }

            // The later validators read the current troop's TeamId, so this guard runs before any
            // of them.
            if (_battleFacade.Troops.Current == null)
            {
                return false;
            }

            bool effectTargetValidation = false;
            switch (spellTier.EffectType)
            {
                case SpellEffectType.AddBacteria:
                    effectTargetValidation = ValidateAddBacteriaEffect(targetPoints, requireTargetPoints, spellTier, spellType);
                    break;

                case SpellEffectType.Teleport:
                    effectTargetValidation = ValidateTeleportEffect(targetPoints, spellTier);
                    break;
                case SpellEffectType.Summon:
                    effectTargetValidation = ValidateSummonEffect(targetPoints, spellTier);
                    break;
                default:
                    // Any effect type without a validator throws here rather than returning false.
                    throw new InvalidOperationException($"EffectType {spellTier.EffectType} is not supported for spells. Programming is needed!");
            }

            // The && short-circuits, so targets are only built after validation passes. For
            // teleport, GetTargetsForSpell runs ValidateTeleportEffect a second time before
            // collecting targets.
            return effectTargetValidation && GetTargetsForSpell(spellType, spellTier, targetPoints).Count > 0;
        }
        
        /// <summary>
        /// Distinct points must equal AmountOfTargets, so duplicates count once. For example, a
        /// two-target tier given (3,4) twice sees one distinct point and fails. At least one of the
        /// resulting tiles must also be a valid summon tile.
        /// </summary>
        private bool ValidateSummonEffect(List<Vector2Int> targetPoints, SpellTier currentTier)
        {
            return currentTier.AmountOfTargets == targetPoints.Distinct().Count() && GetValidSummonTileTargets(targetPoints, currentTier).Count > 0;
        }

        /// <summary>
        /// targetPoints[0] is the troop to move and targetPoints[1] is the destination. Exactly two
        /// different points are required.
        /// </summary>
        private bool ValidateTeleportEffect(List<Vector2Int> targetPoints, SpellTier currentTier)
        {
            if (targetPoints.Count != 2)
            {
                return false;
            }

            if (targetPoints[0] == targetPoints[1])
            {
                return false;
            }
            
            // The lookup passes the current team's id, so the troop is found as seen by the
            // casting team.
            var moverTroop = _battleFacade.Troops.GetAtPoint(_battleFacade.Teams.Current.Id, targetPoints[0]);

            // An empty start tile or a magic-immune troop rejects the teleport before range is
            // checked.
            if (moverTroop == null || moverTroop.IsImmuneToMagic()) // start
            {
                return false;
            }

            // Target types other than Friendly and Enemy skip the alignment check, so they may
            // move any non-immune troop.
            switch (currentTier.Target)
            {
                case SpellTargetType.Friendly:
                    if (moverTroop.TeamId != _battleFacade.Troops.Current.TeamId) // friendlies only
                    {
                        return false;
                    }
                    break;
                case SpellTargetType.Enemy:
                    if (moverTroop.TeamId == _battleFacade.Troops.Current.TeamId) // enemies only
                    {
                        return false;
                    }
                    break;
            }


            var endPoint = targetPoints[1];
            var teleportRange = currentTier.MaxTeleportRange;
            // The reachable area is the circle of MaxTeleportRange tiles around the start point.
            // The destination must lie inside it and on the map.
            var pointsInCircle = _battleFacade.Level.PointsInCircle(targetPoints[0], teleportRange);

            // are we attempting moving within teleport range, and is it on the map
            if (!_battleFacade.Level.IsPointWithinMap(endPoint) ||
                !pointsInCircle.Contains(new int2(endPoint.x, endPoint.y)))
            {
                return false;
            }
            
            // Validate destination
            
            var destinationTroop = _battleFacade.Troops.GetAtPoint(_battleFacade.Teams.Current.Id, endPoint);
            
            // Do not allow moving onto magic immune units

            if (destinationTroop != null && destinationTroop.IsImmuneToMagic()) // does end position have immune troop
            {
                return false;
            }

            // What may sit at the destination depends on the tier's destination mode.
            switch (currentTier.TeleportDestination)
            {
                case SpellTeleportDestination.Tile:
                    // Tile mode needs an unoccupied destination that is walkable for the current
                    // team and reachable by a valid static path from the start.
                    if (destinationTroop == null && GetIsTeleportTileDestinationValid(targetPoints[0], endPoint)) // check for troop or invalid destinations
                    {
                        return true;
                    }
                    break;

                case SpellTeleportDestination.Troop:
                    // Troop mode needs a troop at the destination. When the tier targets Friendly
                    // or Enemy, that troop must also be on the mover's team.
                    if (destinationTroop != null &&
                        (currentTier.Target != SpellTargetType.Friendly || destinationTroop.TeamId == moverTroop.TeamId) &&
                        (currentTier.Target != SpellTargetType.Enemy || destinationTroop.TeamId == moverTroop.TeamId))
                    {
                        return true;
                    }
                    break;

                case SpellTeleportDestination.RandomNeighbour:
                    // RandomNeighbour needs the destination itself to pass the tile test and at
                    // least one of its neighbours to pass it as well.
                    return GetIsTeleportTileDestinationValid(targetPoints[0], endPoint) && GetRandomNeighbourPositions(targetPoints[0], endPoint).Any();

                default:
                    // Any other destination mode accepts the move once range and immunity checks
                    // pass.
                    return true;
            }

            // Reached when the Tile or Troop conditions above fail.
            return false;
        }

        /// <summary>
        /// Validates bacteria-adding spells by target type. It collects the troop at each point,
        /// with a null entry for each empty point, for CheckTroops to inspect.
        /// </summary>
        private bool ValidateAddBacteriaEffect(List<Vector2Int> targetPoints, bool requireTargetPoints, SpellTier currentTier, SpellTypes spellType)
        {
            var troops = new List<IBattleTroopState>();
            foreach (var targetPoint in targetPoints)
            {
                troops.Add(_battleFacade.Troops.GetAtPoint(_battleFacade.Teams.Current.Id, targetPoint));
            }

            // mainTroop is only looked up when points are required. For group target types the
            // list may be empty, and First() would throw on it.
            var mainTroop = requireTargetPoints ? _battleFacade.Troops.GetAtPoint(_battleFacade.Teams.Current.Id, targetPoints.First()) : null;
            var currentTroop = _battleFacade.Troops.Current;

            switch (currentTier.Target)
            {
                case SpellTargetType.Empty:
                    // Empty-target spells need no troop on the first point; any further points are
                    // not checked here.
                    return mainTroop == null;

                case SpellTargetType.Friendly:
                case SpellTargetType.Enemy:
                case SpellTargetType.RangedFriendly:
                case SpellTargetType.RangedEnemy:
                case SpellTargetType.Troop: // Cast when: Required amount of targets for Type
                    TroopAlignmentRequirement alignmentRequirement = TroopAlignmentRequirement.Any; // Specifically targeting user or enemy or any

                    switch (currentTier.Target)
                    {
                        case SpellTargetType.Friendly:
                        case SpellTargetType.RangedFriendly:
                            alignmentRequirement = TroopAlignmentRequirement.Friendly;
                            break;

                        case SpellTargetType.Enemy:
                        case SpellTargetType.RangedEnemy:
                            alignmentRequirement = TroopAlignmentRequirement.Enemy;
                            break;
                    }

                    // Ranged variants add a rangedness requirement on top of the alignment set
                    // just above.
                    bool requireRanged = (currentTier.Target == SpellTargetType.RangedEnemy || currentTier.Target == SpellTargetType.RangedFriendly);

                    int requiredTargets = currentTier.AmountOfTargets;
                    // The count must match exactly. For example, a tier with AmountOfTargets 2
                    // given three points fails and logs a warning.
                    if (requiredTargets != targetPoints.Count)
                    {
                        Debug.LogWarning($"CommonSpellHandler: Casting of {spellType} failed validation. {requiredTargets} targets required, {targetPoints.Count} targets provided.");
                        return false;
                    }


                    return CheckTroops(troops, currentTroop, alignmentRequirement, requireRanged);



                case SpellTargetType.AllRangedFriendlies:
                    // Group target types pass if at least one matching troop exists. Immunity is
                    // not checked here, but GetAddBacteriaTargets filters out immune troops. If
                    // all of them are immune, the final target count in CanCast rejects the cast.
                    return _battleFacade.Troops.GetAllRangedAlliesOf(currentTroop.TeamId).Any();
                case SpellTargetType.AllRangedEnemies:
                    return _battleFacade.Troops.GetAllRangedEnemiesOf(currentTroop.TeamId).Any();
                case SpellTargetType.AllWithBacteriaType:
                    return _battleFacade.Troops.GetAllWithBacteriaType(currentTier.TargetBacteriaType).Any();

                case SpellTargetType.AllFriendlies:
                case SpellTargetType.AllEnemies:
                case SpellTargetType.FriendlyCommander:
                case SpellTargetType.EnemyCommander:
                case SpellTargetType.Tiles:
                case SpellTargetType.AllTroops:
                case SpellTargetType.TilesInCircle:
                case SpellTargetType.EveryTile:
                    // These always pass here; whether anything is actually hit is decided by the
                    // target list that CanCast checks afterwards.
                    return true;
            }

            // Any target type not handled above throws.
            throw new InvalidOperationException("Spell Target:" + currentTier.Target.ToString() + " is not supported!");
        }

        /// <summary>
        /// Every troop in the list must exist, be non-immune, match the alignment and be ranged
        /// when required. A single failure rejects the whole cast. An empty list returns true.
        /// </summary>
        private bool CheckTroops(List<IBattleTroopState> troops, IBattleTroopState currentTroop, TroopAlignmentRequirement alignment, bool requireRanged)
        {
            foreach (var troop in troops)
            {
                if (troop == null)
                {
                    return false;
                }

                if (troop.IsImmuneToMagic())
                {
                    return false;
                }

                bool isFriendly = currentTroop.TeamId == troop.TeamId;

                // Check alignment requirement
                if (alignment == TroopAlignmentRequirement.Friendly && !isFriendly)
                {
                    return false;
                }
                else if (alignment == TroopAlignmentRequirement.Enemy && isFriendly)
                {
                    return false;
                }

                if (requireRanged && !troop.GetIsRanged())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Single-point overload that wraps the point in a list.
        /// </summary>
        public List<SpellTargetDefinition> GetTargetsForSpell(SpellTypes spellType, SpellTier tier, Vector2Int targetPoint)
        {
            var points = new List<Vector2Int>() { targetPoint };
            return GetTargetsForSpell(spellType, tier, points);
        }

        /// <summary>
        /// Returns an empty list when there is no current commander, and throws for an effect type
        /// it cannot resolve.
        /// </summary>
        public List<SpellTargetDefinition> GetTargetsForSpell(SpellTypes spellType, SpellTier tier, List<Vector2Int> targetPoints)
        {
            if (_battleFacade.Commanders.Current == null)
            {
                return new List<SpellTargetDefinition>(0);
            }

            switch (tier.EffectType)
            {
                case SpellEffectType.AddBacteria:
                    return GetAddBacteriaTargets(targetPoints, tier, spellType);

                case SpellEffectType.Teleport:
                    return GetTeleportTargets(targetPoints, tier, spellType);

                case SpellEffectType.Summon:
                    return GetSummonTargets(targetPoints, tier);
            }
            
            throw new InvalidOperationException();
        }
        
        /// <summary>
        /// Summon targets are only Tile definitions for the valid summon tiles.
        /// </summary>
        private List<SpellTargetDefinition> GetSummonTargets(List<Vector2Int> targetPoints, SpellTier currentTier)
        {
            var targets = new List<SpellTargetDefinition>();
            
            targets.AddRange(GetValidSummonTileTargets(targetPoints, currentTier));

            return targets;
        }

        private List<SpellTargetDefinition> GetTeleportTargets(List<Vector2Int> targetPoints, SpellTier currentTier, SpellTypes spellType)
        {
            // Runs the teleport checks again. On success it collects targets around both the start
            // and destination points through the tier's relative tile pattern; otherwise it
            // returns an empty list.
            return ValidateTeleportEffect(targetPoints, currentTier) ? GetTargetsAtPoints(targetPoints, currentTier, currentTier.Target, _battleFacade.Commanders.Current.TeamId, spellType) : new List<SpellTargetDefinition>(0);
        }

        /// <summary>
        /// Builds the affected set for bacteria-adding spells. Point-based types expand chosen
        /// points; group types take troops straight from the facade.
        /// </summary>
        private List<SpellTargetDefinition> GetAddBacteriaTargets(List<Vector2Int> targetPoints, SpellTier currentTier, SpellTypes spellType)
        {
            var targets = new List<SpellTargetDefinition>();
            
            switch (currentTier.Target)
            {
                case SpellTargetType.Empty:
                case SpellTargetType.Friendly:
                case SpellTargetType.Enemy:
                case SpellTargetType.RangedFriendly:
                case SpellTargetType.RangedEnemy:
                case SpellTargetType.Tiles:
                case SpellTargetType.TilesInCircle:
                case SpellTargetType.Troop:
                    // These types depend on the chosen points and the tier's tile pattern,
                    // including the troop filtering done in GetTargetsAtPoints.
                    targets.AddRange(GetTargetsAtPoints(targetPoints, currentTier, currentTier.Target, _battleFacade.Commanders.Current.TeamId, spellType));
                    break;
                case SpellTargetType.AllRangedEnemies:
                    // Group types drop magic-immune troops, matching the immunity rule used for
                    // point targets.
                    targets.AddRange(ConvertTroopsToTargets(_battleFacade.Troops.GetAllRangedEnemiesOf(_battleFacade.Troops.Current.TeamId).Where(t => !t.IsImmuneToMagic())));
                    
                    break;
                case SpellTargetType.AllRangedFriendlies:
                    targets.AddRange(ConvertTroopsToTargets(_battleFacade.Troops.GetAllRangedAlliesOf(_battleFacade.Troops.Current.TeamId).Where(t => !t.IsImmuneToMagic())));
                    break;
                case SpellTargetType.AllTroops:
                    // AllTroops also skips dead troops; the other group queries add no alive check
                    // here.
                    targets.AddRange(ConvertTroopsToTargets(_battleFacade.Troops.All.Where(t => t.GetIsAlive() && !t.IsImmuneToMagic())));
                    break;
                case SpellTargetType.EveryTile:
                    // EveryTile lists every coordinate row by row. For example, a 10-wide, 8-high
                    // level gives 80 points, and each is then expanded by the tier's relative
                    // tiles.
                    var everything = new List<Vector2Int>();
                    for (int y = 0; y < _battleFacade.Level.Height; y++) {
                        for (int x = 0; x < _battleFacade.Level.Width; x++) {
                            everything.Add(new Vector2Int(x, y));
                        }
                    }
                    targets.AddRange(GetTargetsAtPoints(everything, currentTier, currentTier.Target, _battleFacade.Commanders.Current.TeamId, spellType));
                    break;
                case SpellTargetType.AllEnemies:
                    targets.AddRange(ConvertTroopsToTargets(_battleFacade.Troops.GetAllEnemiesOf(_battleFacade.Troops.Current.TeamId).Where(t => !t.IsImmuneToMagic())));
                    break;
                case SpellTargetType.AllFriendlies:
                    targets.AddRange(ConvertTroopsToTargets(_battleFacade.Troops.GetAllAlliesOf(_battleFacade.Troops.Current.TeamId).Where(t => !t.IsImmuneToMagic())));
                    break;
                case SpellTargetType.AllWithBacteriaType:
                    targets.AddRange(ConvertTroopsToTargets(_battleFacade.Troops.GetAllWithBacteriaType(currentTier.TargetBacteriaType).Where(t => !t.IsImmuneToMagic())));
                    break;
                case SpellTargetType.FriendlyCommander:
                    // The friendly commander is whichever of attacker or defender equals the
                    // current commander; the enemy commander on the next case is the other one.
                    targets.Add(ConvertCommanderToTarget(_battleFacade.Commanders.Current == _battleFacade.Commanders.Attacker ? _battleFacade.Commanders.Attacker : _battleFacade.Commanders.Defender));
                    break;
                case SpellTargetType.EnemyCommander:
                    targets.Add(ConvertCommanderToTarget(_battleFacade.Commanders.Current == _battleFacade.Commanders.Attacker ? _battleFacade.Commanders.Defender : _battleFacade.Commanders.Attacker));
                    break;
                default:
                    // Target types not listed, such as Empty on a group spell path, throw here.
                    throw new InvalidOperationException("Spell Target:" + currentTier.Target.ToString() + " is not supported in Cast!");
            }

            return targets;
            
        }
        
        /// <summary>
        /// For TilesInCircle, each point expands to all points within CircleRadius; otherwise the
        /// point is used as given. Each candidate is then kept only if IsValidSummonTileTarget
        /// accepts it, and is returned as a Tile target.
        /// </summary>
        private List<SpellTargetDefinition> GetValidSummonTileTargets(List<Vector2Int> targetPoints, SpellTier spellTier)
        {
            var targetList = new List<Vector2Int>();
            foreach (Vector2Int point in targetPoints)
            {
                if (spellTier.Target == SpellTargetType.TilesInCircle)
                {
                    targetList.AddRange(_converter.PointsInCircle(point.ToInt2(), spellTier.CircleRadius).Select(x => x.ToVector2Int()));
                }
                else
                {
                    targetList.Add(point);
                }
            }

            var voidTiles = targetList.Where(point => IsValidSummonTileTarget(point, spellTier));
            
            return voidTiles.Select(ConvertPositionToTarget).ToList();
        }
        
        /// <summary>
        /// Expands each chosen point by the tier's tile pattern and classifies each resulting cell
        /// as a troop, map entity or tile target. found tracks whether any expanded cell is on the
        /// map; foundTroop tracks whether a qualifying troop was hit.
        /// </summary>
        private List<SpellTargetDefinition> GetTargetsAtPoints(List<Vector2Int> targetPoints, SpellTier currentTier, SpellTargetType targetType, int teamId, SpellTypes spellType)
        {
            // relative target tiles are mirrored horizontally for the defender
            bool found = false;
            var targets = new List<SpellTargetDefinition>();

            bool foundTroop = false; // trying to find target troop
            
            // Decides whether relative offsets are mirrored below.
            var isAttacker = _battleFacade.Commanders.Current == _battleFacade.Commanders.Attacker;

            foreach (var targetPoint in targetPoints)
            {
                List<Vector2Int> tilesInRange = null;
                
                if (currentTier.Target == SpellTargetType.TilesInCircle)
                {
                    // Circle points are turned into offsets from the chosen point, so adding them
                    // back reproduces the circle. They are not mirrored.
                    tilesInRange = _converter.PointsInCircle(targetPoint.ToInt2(), currentTier.CircleRadius)
                        .Select(x => x.ToVector2Int() - targetPoint)
                        .ToList();
                }
                else
                {
                    // Other types use the tier's fixed offsets.
                    tilesInRange = currentTier.RelativeTargetTiles;
                }

                for (int i = 0; i < tilesInRange.Count; i++)
                {
                    Vector2Int offsetPoint = tilesInRange[i];
                    if (currentTier.Target != SpellTargetType.TilesInCircle)
                    {
                        // For the defender, x flips sign. For example, offset (1,0) becomes
                        // (-1,0), so the pattern faces the other side of the field.
                        offsetPoint.x *= isAttacker ? 1 : -1;
                    }

                    var point = targetPoint + offsetPoint;

                    // Off-map cells are still processed below. Only if no cell at all is on the
                    // map does the final step clear the list.
                    found |= _battleFacade.Level.IsPointWithinMap(point);

                    var troop = _battleFacade.Troops.GetAtPoint(_battleFacade.Teams.Current.Id, point);
                    if (troop != null)
                    {
                        if (troop.IsImmuneToMagic())
                        {
                            // A magic-immune troop's cell is added as a plain Tile target, not a
                            // Troop target, and does not set foundTroop.
                            targets.Add(ConvertPositionToTarget(point));
                            continue;
                        }

                        bool isFriendly = troop.TeamId == teamId;
                        bool isRanged = troop.GetIsRanged();

                        // A troop qualifies when its team and rangedness match a single-troop
                        // type, or when the type accepts any occupant. A troop that does not
                        // qualify adds nothing for its cell.
                        if (isFriendly && targetType == SpellTargetType.Friendly || 
                            isFriendly && targetType == SpellTargetType.RangedFriendly && isRanged ||
                            !isFriendly && targetType == SpellTargetType.Enemy ||
                            !isFriendly && targetType == SpellTargetType.RangedEnemy && isRanged ||
                            targetType == SpellTargetType.Troop ||
                            targetType == SpellTargetType.Empty ||
                            targetType == SpellTargetType.Tiles ||
                            targetType == SpellTargetType.TilesInCircle ||
                            targetType == SpellTargetType.EveryTile)
                        {
                            // AcidicBreath ignores troops that have no possible adjacent attack
                            // target.
                            if (spellType == SpellTypes.AcidicBreath && !AttackAdjacentBattleTroopCommand.GetPossibleTargets(troop, _battleFacade).Any())
                            {
                                continue;
                            }
                            
                            targets.Add(ConvertTroopToTarget(troop));
                            foundTroop = true;
                        }
                    }
                    else
                    {
                        // With no troop present, the cell becomes a map entity target if one is
                        // there, otherwise a tile target.
                        var mapEntity = _battleFacade.MapEntities.GetAt(_battleFacade.Teams.Current.Id, point);
                        if (mapEntity != null)
                        {
                            targets.Add(ConvertMapEntityToTarget(mapEntity));
                        }
                        else
                        {
                            targets.Add(ConvertPositionToTarget(point));
                        }
                    }
                }
            }

            // For troop-targeting types, failing to hit any qualifying troop empties the whole
            // list, tiles and entities included. For example, an Enemy spell whose pattern covers
            // only friendly troops returns nothing.
            if (!foundTroop && (targetType == SpellTargetType.Friendly || targetType == SpellTargetType.RangedFriendly || targetType == SpellTargetType.Enemy || targetType == SpellTargetType.Troop || targetType == SpellTargetType.RangedEnemy))
            {
                // Filter invalid targets for AoE spells
                targets.Clear();
            }
            else
            {
                // Other types are cleared only when every expanded cell lay off the map.
                if (!found)
                {
                    targets.Clear();
                }
            }

            return targets;
        }

        /// <summary>
        /// A null sequence gives an empty list; otherwise each troop becomes a Troop target with
        /// its id and position.
        /// </summary>
        private IEnumerable<SpellTargetDefinition> ConvertTroopsToTargets(IEnumerable<IBattleTroopState> troops)
        {
            var targets = new List<SpellTargetDefinition>();

            if (troops == null)
            {
                return targets;
            }

            targets.AddRange(troops.Select(current => ConvertTroopToTarget(current)));
            return targets;
        }

        /// <summary>
        /// Commander targets carry only the commander id, with no position.
        /// </summary>
        private SpellTargetDefinition ConvertCommanderToTarget(ICommanderState commander)
        {
            return new SpellTargetDefinition()
            {
                TargetType = SpellTargetDefinition.Type.Commander,
                Id = commander.Id
            };
        }

        private SpellTargetDefinition ConvertTroopToTarget(IBattleTroopState troop)
        {
            return new SpellTargetDefinition()
            {
                TargetType = SpellTargetDefinition.Type.Troop,
                Id = troop.Id,
                Position = troop.Position
            };
        }

        /// <summary>
        /// Map entity targets carry the entity's id and position.
        /// </summary>
        private SpellTargetDefinition ConvertMapEntityToTarget(IMapEntity mapEntity)
        {
            return new SpellTargetDefinition()
            {
                TargetType = SpellTargetDefinition.Type.MapEntity,
                Id = mapEntity.Id,
                Position = mapEntity.Position
            };
        }

        /// <summary>
        /// Tile targets use Id -1 because no entity is attached; only Position identifies them.
        /// </summary>
        protected SpellTargetDefinition ConvertPositionToTarget(Vector2Int tilePosition)
        {
            return new SpellTargetDefinition()
            {
                TargetType = SpellTargetDefinition.Type.Tile,
                Id = -1,
                Position = tilePosition,
            };
        }

        /// <summary>
        /// The destination must be walkable for the current team, and a static-type path from the
        /// start to it must be valid.
        /// </summary>
        public bool GetIsTeleportTileDestinationValid(Vector2Int startPos, Vector2Int endPos)
        {
            var teamId = _battleFacade.Teams.Current.Id;

            return _battleFacade.Level.IsWalkable(teamId, endPos) &&
                   _battleFacade.Level.PointsInPath(teamId, startPos, endPos, BattlePathType.Static).GetIsValid();
        }

        /// <summary>
        /// Returns the neighbours of the destination that pass the same tile-destination test,
        /// measured from the original start.
        /// </summary>
        protected List<int2> GetRandomNeighbourPositions(Vector2Int startPos, Vector2Int endPos)
        {
            return _converter.NeighbouringPoints(endPos.ToInt2()).Where(neighbour => GetIsTeleportTileDestinationValid(startPos, neighbour.ToVector2Int()))
                .ToList();
        }
        
        /// <summary>
        /// A tile qualifies when it is walkable, or when the tier allows occupied tiles and a troop
        /// stands on it. In either case, no enabled, visible map entity may sit on the tile.
        /// </summary>
        public bool IsValidSummonTileTarget(Vector2Int point, SpellTier spellTier)
        {
            return (_battleFacade.Level.IsWalkable(_battleFacade.Teams.Current.Id, point) || (spellTier.IncludeTilesOccupiedByTroops && _battleFacade.Troops.GetAtPoint(_battleFacade.Teams.Current.Id, point) != null)) && _battleFacade.MapEntities.All.Where(x=>x.IsEnabled && x.IsVisibleInGame).All(x => x.Position != point);
        }
        
        /// <summary>
        /// Alignment filter used by CheckTroops; Any skips the team comparison.
        /// </summary>
        public enum TroopAlignmentRequirement
        {
            Any,
            Friendly,
            Enemy
        }
    }
}
