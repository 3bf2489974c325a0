/*
 * Targets one enemy with Arcane Bolt. The must-cast picks the highest-valued enemy that the
 * spell's damage would kill outright, and normal casting simply picks the enemy with the fewest
 * units. Both comparisons are strict, so on a tie the enemy found first is kept.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Bacterias;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
  public class BattleSpellArcaneBoltOption : AbstractBattleCastSpellOption
  {
    public BattleSpellArcaneBoltOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
      ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(
      battleFacade, spellsLookup, spellHandler, factionLookup)
    {
    }

    protected override SpellTypes SpellType => SpellTypes.ArcaneBolt;

    protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
    {
      int damage =
        decisionInput.GetCustomEffectValue(Commander, SpellDefinition,
          GenericBacteriaCustomEffect.Damage);

      // Find the most valuable troop we can do a 100% kill on
      var enemies = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId);
      // Starting at int.MinValue lets any killable enemy become the first candidate.
      int bestValue = int.MinValue;
      IBattleTroopState target = null;
      foreach (IBattleTroopState enemyTroop in enemies)
      {
        if (decisionInput.WillKill(enemyTroop, damage))
        {
          int value = decisionInput.GetTroopValue(enemyTroop);
          if (value > bestValue)
          {
            bestValue = value;
            target = enemyTroop;
          }
        }
      }

      if (target != null)
      {
        targets = new[] {target.Position};
        return true;
      }

      // No enemy would be killed, so must-cast does not apply.
      targets = null;
      return false;
    }

    protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
    {
      // Find the smallest enemy troop
      int lowestSize = int.MaxValue;
      IBattleTroopState target = null;
      foreach (IBattleTroopState enemyTroop in BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId))
      {
        if (enemyTroop.Stats.Size < lowestSize)
        {
          lowestSize = enemyTroop.Stats.Size;
          target = enemyTroop;
        }
      }

      // Normal casting always reports success once a target is set; the sanity check then confirms
      // it.
      targets = new[] {target.Position};
      return true;
    }

    protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
    {
      return false;
    }

    protected override bool CanSaveFor => true;
  }
}
