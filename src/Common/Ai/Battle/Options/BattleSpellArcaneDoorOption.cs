/*
 * Uses Arcane Door to teleport the current troop, with targets ordered as its current position
 * followed by the destination. Only the must-cast path applies; normal casting never finds
 * targets. The cast is skipped for defenders of a walled siege and for very low aggression.
 * Otherwise a melee placement next to the best-valued enemy the troop would survive attacking is
 * tried first, then a ranged retreat along the row away from melee threats.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Battle;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
  public class BattleSpellArcaneDoorOption : AbstractBattleCastSpellOption
  {
    public BattleSpellArcaneDoorOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
      ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(
      battleFacade, spellsLookup, spellHandler, factionLookup)
    {
    }

    protected override SpellTypes SpellType => SpellTypes.ArcaneDoor;

    protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
    {
      targets = null;
      
      bool isSiegeWithWalls = decisionInput.BattleFacade.Level.MapType.IsSiegeWithWalls();
      bool isAttacker = Commander.TeamId == decisionInput.BattleFacade.Teams.AttackingTeam.Id;
      // In a walled siege only the attacker may teleport; the defender keeps its troops behind the
      // walls.
      if (isSiegeWithWalls && !isAttacker)
      {
        return false;
      }
      
      IsAggressorBlackboardObject isAggressorBlackboardObject =
        Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId);
      if (isAggressorBlackboardObject.VeryLowAggression)
      {
        return false;
      }
      
      bool isAttackerInSiegeWithWalls = isAttacker && isSiegeWithWalls;
      // Attackers of a walled siege may also move troops with holding roles, to get them past the
      // walls.
      if (FindBestMeleeTarget(decisionInput, isAttackerInSiegeWithWalls, out Vector2Int[] res1))
      {
        // Copies the first two positions, origin then destination, from the search result.
        targets = new[] {res1[0], res1[1]};
        return true;
      }

      if (FindBestRangedTarget(decisionInput, out Vector2Int[] res2))
      {
        targets = new[] {res2[0], res2[1]};
        return true;
      }

      return false;
    }

    protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
    {
      targets = null;
      return false;
    }

    private bool FindBestMeleeTarget(BattleDecisionInput decisionInput, bool isAttackerInSiegeWithWalls,
      out Vector2Int[] targets)
    {
      targets = null;
      
      IBattleTroopState currentTroop = BattleFacade.Troops.Get(BattleFacade.Queue.CurrentTroopId);
      
      // No point casting arcane door if the current troop can't attack in melee
      if (!currentTroop.GetCanAttackMelee(false) || currentTroop.GetIsRanged())
      {
        return false;
      }

      // Don't cast if the current troop is protecting ranged allies
      SelectedTroopRoleBlackboardObject troopRoleBlackboardObject =
        Blackboard.GetObjects<SelectedTroopRoleBlackboardObject>().FirstOrDefault(o => o.TroopId == currentTroop.Id);
      // Holding roles are rejected, except when the team is attacking a walled siege.
      if (troopRoleBlackboardObject.TroopRole is TroopRole.Skirmish or TroopRole.Guard or TroopRole.Support or TroopRole.Protector)
      {
        if (!isAttackerInSiegeWithWalls)
        {
          return false;
        }
      }

      // Don't cast if an enemy is already within attack range
      IEnumerable<IBattleTroopState> allEnemiesWithinMeleeReach =
        BattleFacade.Level.AllEnemiesWithinMeleeReach(currentTroop, false);
      if (allEnemiesWithinMeleeReach.Any())
      {
        return false;
      }

      // Candidate destinations are all points within this radius of the troop.
      int teleportRange = decisionInput.MaxTeleportRange(Commander, SpellDefinition);
      Vector2Int? bestTargetPosition = null;
      // Starting at 0 means enemies valued below 0 are never picked.
      int bestTargetValue = 0;
      foreach (int2 potentialPos in BattleFacade.Level.PointsInCircle(currentTroop.Position, teleportRange))
      {
        var position = potentialPos.ToVector2Int();
        if (!BattleFacade.Level.IsWalkable(currentTroop.TeamId, position))
        {
          continue;
        }

        foreach (IBattleTroopState enemyTroop in BattleFacade.Level.AllAttackableEnemiesFromPosition(currentTroop, position))
        {
          int enemyTroopValue = decisionInput.GetTroopValue(enemyTroop);
          // Only strictly lower values are skipped, so a later position with an equally valued
          // enemy replaces the earlier one.
          if (enemyTroopValue < bestTargetValue)
          {
            continue;
          }

          int currentSizeLeft = currentTroop.Stats.Size;
          // A retaliation is simulated only if the enemy can retaliate and can melee the
          // destination from where it stands.
          if (enemyTroop.GetCanRetaliate() && BattleFacade.Level.CanMeleeFromCurrentPosition(enemyTroop, position))
          {
            // Casting arcane door would lead to a retaliation, so calculate what the retaliation damage would be.
            int attackingTroopSize = currentTroop.Stats.Size;
            int totalLeft = enemyTroop.Stats.Size;
            bool hasRegeneration = enemyTroop.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.RegenerationRanged);

            // We use two attack previews to see how many enemies would be killed and how big the retaliation would be.
            // If the retaliation is lethal, we don't want to pick this position.

            // A troop with regeneration is assumed to retaliate at full size.
            if (!hasRegeneration)
            {
              // Subtracts the average kills of the troop's own attack to get the retaliating
              // enemy's remaining units.
              AttackPreview retaliationAttackPreview = BattleFacade.Troops.GetAttackPreview(currentTroop, enemyTroop, DamageType.Melee);
              totalLeft -= retaliationAttackPreview.KillRange.average;
            }

            // If the attack is expected to wipe out the enemy, there is no retaliation and the
            // troop keeps its full size.
            if (totalLeft > 0)
            {
              AttackPreview retaliationCounterAttack = BattleFacade.Troops.GetAttackPreview(enemyTroop, currentTroop, DamageType.Melee,
                totalLeft, attackingTroopSize);

              // Against regenerating enemies the worst case is used: the position is rejected if
              // the maximum counterattack kills would wipe out the troop.
              if (hasRegeneration && currentSizeLeft - retaliationCounterAttack.KillRange.max <= 0)
              {
                continue;
              }

              // Otherwise the troop's expected survivors subtract the average counterattack kills.
              currentSizeLeft -= retaliationCounterAttack.KillRange.average;
            }
          }

          // Example: 10 units losing an average of 4 to retaliation leave 6, so the position is
          // accepted.
          if (currentSizeLeft > 0)
          {
            // The troop will survive if it is teleported to this position, so it's a valid target
            bestTargetPosition = position;
            bestTargetValue = enemyTroopValue;
          }
        }
      }

      if (!bestTargetPosition.HasValue)
      {
        return false;
      }

      // Origin first, destination second, the order the ArcaneDoor cast expects here.
      targets = new[] {currentTroop.Position, bestTargetPosition.Value};
      return true;
    }

    private bool FindBestRangedTarget(BattleDecisionInput decisionInput, out Vector2Int[] targets)
    {
      targets = null;

      IBattleTroopState currentTroop = BattleFacade.Troops.Get(BattleFacade.Queue.CurrentTroopId);
      // Used for troops that can attack at range, after the melee search has failed.
      if (!currentTroop.GetCanAttackRanged(false))
      {
        return false;
      }

      IEnumerable<IBattleTroopState> enemyTroops = BattleFacade.Troops.GetAllEnemiesOf(currentTroop.TeamId);
      // No point casting arcane door if there is no enemy in melee range
      if (!enemyTroops.Any(t =>
            t.GetCanAttackOtherTroopMelee(currentTroop) &&
            t.GetIsWithinRange(currentTroop.Position, DamageType.Melee, decisionInput.BattleFacade.Level)))
      {
        return false;
      }

      int teleportRange = decisionInput.MaxTeleportRange(Commander, SpellDefinition);
      bool isAttacker = currentTroop.TeamId == BattleFacade.Teams.AttackingTeam.Id;
      // Attackers move toward lower x and defenders toward higher x, along the troop's row.
      Vector2Int dir = new Vector2Int(isAttacker ? -1 : 1, 0);
      Vector2Int currentTroopPosition = currentTroop.Position;

      // Don't calculate proper ranged retaliation, simply pick the farthest walkable position behind the troop
      // where no enemy can reach it in melee and an enemy can still be attacked.
      for (int currentRange = teleportRange; currentRange > 0; currentRange--)
      {
        Vector2Int teleportPosition = currentTroopPosition + dir * currentRange;
        if (!BattleFacade.Level.IsWalkable(currentTroop.TeamId, teleportPosition))
        {
          continue;
        }

        // Rejects destinations that any enemy could still reach in melee.
        if (enemyTroops.Any(t =>
              t.GetCanAttackOtherTroopMelee(currentTroop) &&
              t.GetIsWithinRange(teleportPosition, DamageType.Melee, decisionInput.BattleFacade.Level)))
        {
          continue;
        }

        // Requires at least one enemy to remain attackable from the destination.
        if (BattleFacade.Level.AllAttackableEnemiesFromPosition(currentTroop, teleportPosition).Any())
        {
          targets = new[] {currentTroop.Position, teleportPosition};
          return true;
        }
      }

      return false;
    }

    protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
    {
      return false;
    }

    /// <summary>
    /// Saving is allowed, so affordability is checked against the supplied wallet.
    /// </summary>
    protected override bool CanSaveFor => true;
  }
}
