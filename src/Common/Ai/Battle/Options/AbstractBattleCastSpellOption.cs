/*
 * Scores and performs one battle spell cast for a commander as a utility-AI option, with each
 * subclass supplying the spell type, its target searches, whether a cast is extra good and whether
 * the AI may save essence for it. Reinitialize must run before scoring, because it binds the
 * commander, wallet and permission flag, loads the spell definition and clears targets and the
 * must-cast flag. The "Normal casting" consideration reads the flag set by "Must cast", so it
 * depends on "Must cast" being evaluated first. Execute then either issues the cast or, when the
 * commander cannot pay, records on the blackboard that the team is done casting and saved essence.
 */
using System;
using System.Linq;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
  public abstract class AbstractBattleCastSpellOption : PoolableBattleOption,
    IReinitializable<ICommanderState, IEssenceWallet, bool>
  {
    /// <summary>
    /// Used only by the final sanity check, to ask whether the spell can be cast on the chosen
    /// targets.
    /// </summary>
    private readonly ICommonSpellHandler _spellHandler;
    protected readonly ICommonBattleFacade BattleFacade;
    protected readonly ISpellsLookup SpellsLookup;
    protected readonly IFactionLookup FactionLookup;

    [Inject] protected readonly ITroopAbilityUtility TroopAbilityUtility;
    [Inject] protected BattleDecisionInput DecisionInput;

    /// <summary>
    /// Per-use state, overwritten by Reinitialize each time the pooled option is reused.
    /// </summary>
    protected ISpellDefinition SpellDefinition;
    protected Vector2Int[] TargetPositions;
    protected ICommanderState Commander;
    protected IEssenceWallet EssenceWallet;

    /// <summary>
    /// Set from Reinitialize; when false, only the must-cast path can give this option a score.
    /// </summary>
    private bool _normalSpellcastingAllowed;
    /// <summary>
    /// Set by "Must cast" so that "Normal casting" stays neutral and does not overwrite the
    /// must-cast targets or score.
    /// </summary>
    private bool _mustCastTargetsFound;

    protected abstract SpellTypes SpellType { get; }

    /// <summary>
    /// Fills the targets for an ordinary cast and returns whether one is worthwhile; a false result
    /// throws the option away unless must-cast already succeeded.
    /// </summary>
    protected abstract bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets);

    protected abstract bool ExtraGoodToCast(BattleDecisionInput decisionInput);

    /// <summary>
    /// Chooses the wallet for "Can afford": true checks the wallet passed to Reinitialize, false
    /// checks the commander's own wallet.
    /// </summary>
    protected abstract bool CanSaveFor { get; }

    protected AbstractBattleCastSpellOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
      ICommonSpellHandler spellHandler, IFactionLookup factionLookup)
    {
      BattleFacade = battleFacade;
      SpellsLookup = spellsLookup;
      _spellHandler = spellHandler;
      FactionLookup = factionLookup;
    }

    public override int InitialPoolCount => 1;

    public void Reinitialize(ICommanderState castingCommander, IEssenceWallet essenceWallet,
      bool normalSpellcastingAllowed)
    {
      Commander = castingCommander;
      EssenceWallet = essenceWallet;
      _normalSpellcastingAllowed = normalSpellcastingAllowed;
      SpellDefinition = SpellsLookup.GetSpellDefinition(SpellType);
      // An empty array rather than null, so the sanity check's ToList and the Name and Position
      // getters work before any search has run.
      TargetPositions = Array.Empty<Vector2Int>();
      _mustCastTargetsFound = false;
    }

    /// <summary>
    /// Always executable; unwanted casts are removed through ThrowAway results from the
    /// considerations.
    /// </summary>
    public sealed override bool CanExecute => true;

    protected override void InitConsiderations()
    {
      Consider("Can afford", _ =>
      {
        // A savable spell passes if the supplied wallet can pay, even when the commander's own
        // wallet cannot yet; Execute then turns the choice into saving.
        if (CanSaveFor)
        {
          if (!EssenceWallet.CanAffordToCast(SpellDefinition, 1))
          {
            return UtilityCalculation.ThrowAway;
          }
        }
        else if (!Commander.EssenceWallet.CanAffordToCast(SpellDefinition, 1))
        {
          return UtilityCalculation.ThrowAway;
        }

        return UtilityCalculation.Indifferent;
      });

      Consider("Must cast", input =>
      {
        if (FindMustCastTargets(input, out Vector2Int[] targets))
        {
          // Keeps the earlier targets when a subclass succeeds with null, as targetless spells do,
          // so TargetPositions stays an empty array.
          TargetPositions = targets ?? TargetPositions;
          _mustCastTargetsFound = true;
          UtilityCalculation calculation = TakeCalculation(40);
          // Must-cast base score plus the cost-tier bonus from GetEssenceScore.
          calculation.Score = AiSpellsProvider.MustCastScore + GetEssenceScore();
          return calculation;
        }

        return UtilityCalculation.Indifferent;
      });

      Consider("Normal casting", input =>
      {
        // A successful must-cast leaves this consideration neutral so the must-cast score stands.
        if (_mustCastTargetsFound)
        {
          return UtilityCalculation.Indifferent;
        }

        if (!_normalSpellcastingAllowed)
        {
          return UtilityCalculation.ThrowAway;
        }

        if (!FindTargets(input, out Vector2Int[] targets))
        {
          return UtilityCalculation.ThrowAway;
        }

        TargetPositions = targets ?? TargetPositions;
        bool extraGood = ExtraGoodToCast(input);
        UtilityCalculation calculation = TakeCalculation(40);
        // ExtraGoodToCast is called right after FindTargets, so subclasses may cache the verdict
        // during FindTargets.
        calculation.Score = extraGood ? AiSpellsProvider.ExtraGoodToCastScore : AiSpellsProvider.NormalCastScore;
        calculation.Score += GetEssenceScore();
        return calculation;
      });

      // Validates whichever target set was stored last, including an empty list for spells that
      // take no targets.
      Consider("Can cast sanity check", _ =>
        _spellHandler.CanCast(SpellType, TargetPositions.ToList(), true)
          ? UtilityCalculation.Indifferent
          : UtilityCalculation.ThrowAway);
    }

    /// <summary>
    /// Maps the spell's converted cost to a bonus using inclusive upper bounds: a cost equal to
    /// LowTierMaxCost earns LowTierScore, one just above it the medium score, and anything above
    /// HighTierMaxCost the very high score.
    /// </summary>
    private float GetEssenceScore()
    {
      int cost = SpellDefinition.ConvertedCost;
      if (cost <= AiSpellsProvider.LowTierMaxCost)
      {
        return AiSpellsProvider.LowTierScore;
      }

      if (cost <= AiSpellsProvider.MediumTierMaxCost)
      {
        return AiSpellsProvider.MediumTierScore;
      }

      if (cost <= AiSpellsProvider.HighTierMaxCost)
      {
        return AiSpellsProvider.HighTierScore;
      }

      return AiSpellsProvider.VeryHighTierScore;
    }

    /// <summary>
    /// Default for spells without a must-cast rule: hands back the current targets and reports no
    /// must-cast.
    /// </summary>
    protected virtual bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
    {
      targets = TargetPositions;
      return false;
    }

    protected virtual void PreExecute()
    {
    }

    public override Async Execute()
    {
      // Rechecks the commander's real wallet, so an option chosen only through the supplied wallet
      // results in saving instead of casting.
      if (Commander.EssenceWallet.CanAffordToCast(SpellDefinition, 1))
      {
        PreExecute();
        BattleFacade.Commands.CastSpell(Commander.TeamId, SpellType, TargetPositions.ToList());
        SetSavedLastTurn(false);
      }
      else
      {
        // Marks the team as done casting for this decision, then records that essence was saved.
        Blackboard.AddObject(new IsDoneCastingSpellsBlackboardObject(Commander.TeamId));
        SetSavedLastTurn(true);
      }

      return Async.MakePrecompleted();
    }

    /// <summary>
    /// Updates the team's existing essence forecast on the blackboard, or adds one if the team has
    /// none yet.
    /// </summary>
    private void SetSavedLastTurn(bool savedLastTurn)
    {
      EssenceForecastBlackboardObject forecast = Blackboard.GetObjects<EssenceForecastBlackboardObject>()
        .FirstOrDefault(o => o.TeamId == Commander.TeamId);
      if (forecast == null)
      {
        Blackboard.AddObject(new EssenceForecastBlackboardObject(Commander.TeamId, savedLastTurn));
        return;
      }

      forecast.SavedLastTurn = savedLastTurn;
    }

    public override string Name
    {
      get
      {
        // Labels the option as saving whenever the commander's own wallet cannot pay, whatever
        // targets were found.
        if (!Commander.EssenceWallet.CanAffordToCast(SpellDefinition, 1))
        {
          return $"Save essence for Spell {SpellType}";
        }

        string name = $"Cast Spell {SpellType}";
        if (TargetPositions != null && TargetPositions.Any())
        {
          name = name + " on " + string.Join(", ", TargetPositions);
        }

        return name;
      }
    }

    /// <summary>
    /// Orders spell options after a base of 100 by the spell type's enum value.
    /// </summary>
    public override int Sorting => 100 + (int)SpellType;

    public override int TeamId => Commander.TeamId;

    public override Vector2Int? Position
    {
      get
      {
        if (TargetPositions == null)
        {
          return null;
        }

        // An empty target array gives default(Vector2Int), (0, 0), not null.
        return TargetPositions.FirstOrDefault();
      }
    }
  }
}
