/*
 * Scores the Advance spell only as a must-cast for the troop whose turn it currently is; normal
 * casting never finds targets and saving for it is disabled. The must-cast check rejects the cast
 * when the team's aggression is very low, the troop has a holding role, cannot move, cannot melee
 * or is ranged, or already has an enemy within melee reach. It then looks for an enemy reachable
 * with the extended reach that the troop would wipe out, or whose counterattack would neither wipe
 * the troop out nor out-damage it, and leaves final target selection to the decision input.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Spells;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
  public class BattleSpellAdvanceOption : AbstractBattleCastSpellOption
  {
    public BattleSpellAdvanceOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
      ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(
      battleFacade, spellsLookup, spellHandler, factionLookup)
    {
    }

    protected override SpellTypes SpellType => SpellTypes.Advance;

    protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
    {
      targets = null;
      IsAggressorBlackboardObject isAggressorBlackboardObject =
        Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId);
      // Expects the blackboard to hold an aggression object for this team.
      if (isAggressorBlackboardObject.VeryLowAggression)
      {
        return false;
      }

      IBattleTroopState currentTroop = BattleFacade.Troops.Get(BattleFacade.Queue.CurrentTroopId);
      
      // Don't cast if the current troop is protecting ranged allies
      SelectedTroopRoleBlackboardObject troopRoleBlackboardObject =
        Blackboard.GetObjects<SelectedTroopRoleBlackboardObject>().FirstOrDefault(o => o.TroopId == currentTroop.Id);
      // Troops with these roles hold their position, so moving them forward is not wanted.
      if (troopRoleBlackboardObject.TroopRole is TroopRole.Skirmish or TroopRole.Guard or TroopRole.Support
          or TroopRole.Protector)
      {
        return false;
      }

      // Don't cast if the troop has no movement
      if (currentTroop.Stats.Movement.GetValue() == 0)
      {
        return false;
      }

      // Don't cast if the troop is ranged
      if (!currentTroop.GetCanAttackMelee(false) || currentTroop.GetIsRanged())
      {
        return false;
      }

      // Don't cast if an enemy is already within attack range
      IEnumerable<IBattleTroopState> allEnemiesWithinMeleeReach =
        BattleFacade.Level.AllEnemiesWithinMeleeReach(currentTroop, false);
      if (allEnemiesWithinMeleeReach.Any())
      {
        return false;
      }

      // Don't cast if there's no enemy that might be killed by moving first
      int movePointsWithoutBonus = decisionInput.AmountOfTargets(Commander, SpellDefinition);
      int currentSize = currentTroop.Stats.Size;
      bool foundEnemyToAttack = false;
      foreach (IBattleTroopState enemy in BattleFacade.Level.AllEnemiesWithinMeleeReach(currentTroop, false, movePointsWithoutBonus))
      {
        AttackPreview attack = BattleFacade.Troops.GetAttackPreview(currentTroop, enemy, DamageType.Melee, currentSize, enemy.Stats.Size, true);
        int enemyTroopSize = enemy.Stats.Size;
        // Example: an enemy of 20 units and a maximum kill of 25 leaves -5, so this enemy counts.
        int sizeLeftAfterAttack = enemyTroopSize - attack.KillRange.max;
        if (sizeLeftAfterAttack <= 0)
        {
          foundEnemyToAttack = true;
          break;
        }
        
        // The counterattack preview uses the enemy's surviving units as attacker size against the
        // troop's full size.
        AttackPreview counterAttack = BattleFacade.Troops.GetAttackPreview(enemy, currentTroop, DamageType.Melee, sizeLeftAfterAttack, currentSize, true);
        // Both must hold: the counter cannot wipe out the troop, and it deals no more maximum
        // damage than the troop's attack.
        if (counterAttack.KillRange.max < currentSize && counterAttack.DamageRange.max <= attack.DamageRange.max)
        {
          foundEnemyToAttack = true;
          break;
        }
      }

      if (!foundEnemyToAttack)
      {
        // No enemy would be killed or fall under the retaliation threshold. We shouldn't cast Advance.
        return false;
      }

      // Target positions come from the decision input, based on the current troop.
      return decisionInput.FinishFindTargets(Commander, SpellDefinition, currentTroop, out targets);
    }

    /// <summary>
    /// Never finds normal targets, so "Normal casting" always throws this option away unless the
    /// must-cast succeeded.
    /// </summary>
    protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
    {
      targets = null;
      return false;
    }

    protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
    {
      return false;
    }

    protected override bool CanSaveFor => false;
  }
}
