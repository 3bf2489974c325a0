/*
 * Weighs Apocalypse, which the code treats as dealing the spell's custom damage value to stacks on
 * both sides. Both searches return null targets, so the base option keeps an empty target list.
 * Neither search casts when the opponent's wallet is flagged as always empty. Normal casting needs
 * enemy damage at least twice its own damage, and three times makes it extra good. Must-cast fires
 * on a lost position with a damage edge, on a fourfold damage edge, or when it kills more enemy
 * stacks than own stacks.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Bacterias;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
  public class BattleSpellApocalypseOption : AbstractBattleCastSpellOption
  {
    private const int NormalCastEnemyDamageMultiplier = 2;
    private const int NormalCastExtraGoodEnemyDamageMultiplier = 3;

    private const int MustCastEnemyDamageMultiplier = 4;
    private const int MustCastMinimumEnemyStacksKilled = 3;

    private bool _extraGood;

    public BattleSpellApocalypseOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
      ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(
      battleFacade, spellsLookup, spellHandler, factionLookup)
    {
    }

    protected override SpellTypes SpellType => SpellTypes.Apocalypse;

    protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
    {
      targets = null;
      if (BattleFacade.Commanders.Opponent.EssenceWallet.AlwaysEmpty)
      {
        return false;
      }

      int damage =
        decisionInput.GetCustomEffectValue(Commander, SpellDefinition,
          GenericBacteriaCustomEffect.Damage);

      int ownDamage = decisionInput.AllyDamageDone(Commander, damage);
      int enemyDamage = decisionInput.EnemyDamageDone(Commander, damage);

      // Cast if the opponent is about to win and it would hurt their stacks, or if it'd do significantly more damage to them than to you.
      if (decisionInput.HasLost(Commander) && enemyDamage > ownDamage)
      {
        return true;
      }

      // Example: own damage 100 needs at least 400 enemy damage; with own damage 0, any
      // non-negative enemy damage passes.
      if (enemyDamage >= ownDamage * MustCastEnemyDamageMultiplier)
      {
        return true;
      }

      int myCount = 0;
      int myWeakerCount = 0;
      foreach (IBattleTroopState playerStack in BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId))
      {
        myCount++;

        if (decisionInput.WillKill(playerStack, damage))
        {
          myWeakerCount++;
        }
      }

      int opponentWeakerCount = 0;
      foreach (IBattleTroopState enemyStack in BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId))
      {
        if (decisionInput.WillKill(enemyStack, damage))
        {
          opponentWeakerCount++;
        }
      }

      // Never cast if all our stacks would be killed, that would permaloss us
      if (myWeakerCount == myCount)
      {
        return false;
      }

      // Only cast if more enemy stacks than own stacks would be killed, and enough enemy stacks would be killed
      if (myWeakerCount < opponentWeakerCount && opponentWeakerCount >= MustCastMinimumEnemyStacksKilled)
      {
        return true;
      }

      return false;
    }

    protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
    {
      targets = null;
      // Reset on every evaluation so a stale verdict cannot carry over to ExtraGoodToCast.
      _extraGood = false;

      if (BattleFacade.Commanders.Opponent.EssenceWallet.AlwaysEmpty)
      {
        return false;
      }

      int damage =
        decisionInput.GetCustomEffectValue(Commander, SpellDefinition,
          GenericBacteriaCustomEffect.Damage);

      int ownDamage = decisionInput.AllyDamageDone(Commander, damage);
      int enemyDamage = decisionInput.EnemyDamageDone(Commander, damage);


      // Example: own damage 50 needs 100 enemy damage to cast, and 150 or more makes it extra
      // good.
      if (enemyDamage >= ownDamage * NormalCastEnemyDamageMultiplier)
      {
        if (enemyDamage >= ownDamage * NormalCastExtraGoodEnemyDamageMultiplier)
        {
          _extraGood = true;
        }

        return true;
      }

      return false;
    }

    protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
    {
      return _extraGood;
    }

    protected override bool CanSaveFor => true;
  }
}
