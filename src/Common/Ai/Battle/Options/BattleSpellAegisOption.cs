/*
 * Chooses one own troop to shield with Aegis, but only when every relevant ranged enemy can attack
 * exactly that one troop and no other. The must-cast and normal searches share
 * FindBestOwnTroopTargets and differ only in which weakened enemies are ignored. Must-cast skips
 * any ranged enemy below half its maximum size, while normal casting skips only those below a
 * quarter.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
  public class BattleSpellAegisOption : AbstractBattleCastSpellOption
  {
    private const float MustCastEnemyRangedTroopSizeThreshold = 0.5f;
    private const float EnemyRangedTroopSizeThreshold = 0.25f;

    public BattleSpellAegisOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
      ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(
      battleFacade, spellsLookup, spellHandler, factionLookup)
    {
    }

    protected override SpellTypes SpellType => SpellTypes.Aegis;

    protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
    {
      return FindBestOwnTroopTargets(true, out targets);
    }

    protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
    {
      return FindBestOwnTroopTargets(false, out targets);
    }
    
    private bool FindBestOwnTroopTargets(bool forMustCast, out Vector2Int[] targets)
    {
      targets = null;
      float threshold = forMustCast ? MustCastEnemyRangedTroopSizeThreshold : EnemyRangedTroopSizeThreshold;

      // Check all ranged enemies that can attack. If an enemy can attack more than one ally, or enemies target different allies, don't cast Aegis.
      // Enemy troops that are significantly damaged are ignored.
      IBattleTroopState potentialTargetTroop = null;
      ICollection<IBattleTroopState> rangedEnemies = BattleFacade.Troops.GetAllRangedEnemiesOf(Commander.TeamId)
        .ToArray();
      foreach (IBattleTroopState enemyTroop in rangedEnemies)
      {
        // Example: with a maximum size of 40 and 15 units left, the must-cast threshold of 20
        // skips the enemy but the normal threshold of 10 counts it.
        bool troopIsSignificantlyDamaged = enemyTroop.Stats.Size < enemyTroop.Stats.MaxTroopSize.GetValue() * threshold;
        if (troopIsSignificantlyDamaged)
        {
          continue;
        }

        List<IBattleTroopState> possibleTargets = BattleFacade.Level.AllAttackableEnemies(enemyTroop, true);
        bool enemyCanAttackTroops = possibleTargets.Any();
        if (!enemyCanAttackTroops)
        {
          continue;
        }

        bool hasMoreThanOneTarget = possibleTargets.Count > 1;
        // A second counted enemy whose only target differs from the troop already chosen also
        // cancels the cast.
        bool otherTroopAlreadyTargeted = potentialTargetTroop != null && possibleTargets[0] != potentialTargetTroop;
        if (hasMoreThanOneTarget || otherTroopAlreadyTargeted)
        {
          return false;
        }

        // Don't cast Aegis if the target already has resistance against ranged damage. It wastes the resistance.
        if (possibleTargets[0].Stats.RangedAttack.ResistancePercent.GetValue() > 0)
        {
          return false;
        }

        potentialTargetTroop = possibleTargets[0];
      }

      // Stays null when no ranged enemy was counted or none could attack, which returns false.
      if (potentialTargetTroop != null)
      {
        targets = new[] {potentialTargetTroop.Position};
        return true;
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
