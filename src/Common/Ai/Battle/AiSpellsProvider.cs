/*
 * Builds the battle AI's list of spell actions for a commander each time GetOptions is called. A
 * reused option list is cleared and refilled. It gets two scenario options, skipped in quick
 * battles, and one pooled option per spell type. Each spell option is reinitialized with a shared
 * essence wallet and one flag saying whether normal casting is allowed. The wallet holds the
 * commander's current essence and, when the forecast applies, essence that allied queue entries
 * would add before an enemy acting this round could damage an ally. GetOptions reads the
 * blackboard whenever a current commander exists, so Configure has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Ai.Battle.Options;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle
{
    public class AiSpellsProvider : IAiOptionProvider<ICommanderState>, IKnowledgeSource
    {
        public bool IsEnabled { get; } = true;

        /// <summary>
        /// Filled by Zenject field injection; the facade supplies the queue, troops, level,
        /// quick-battle flag and random seed used below.
        /// </summary>
        [Inject] private readonly ICommonBattleFacade _battleFacade;
        [Inject] private readonly IAiPool _aiPool;

        public static readonly float MustCastScore = 0.75f;
        public static readonly float ExtraGoodToCastScore = 0.5f;
        public static readonly float NormalCastScore = 0.25f;
        
        // We use a mix and match of tiers and costs to make scoring the spell options easier for the Ai to use.
        // The idea is to encourage casting spells that cost just a little more essence without it having to be
        // a super jump over the lower cost options.  It also allows us to quickly swap priority of spell options
        // without having a huge mess as well.
        public const int LowTierMaxCost = 5;
        public static readonly float LowTierScore = 0.10f;
        public const int MediumTierMaxCost = 8;
        public static readonly float MediumTierScore = 0.15f;
        public const int HighTierMaxCost = 10;
        public static readonly float HighTierScore = 0.20f;
        public static readonly float VeryHighTierScore = 0.25f;

        public static readonly UtilityCalculation FlairSpellScenarioCalculation = new UtilityCalculation(AiUtilityScore.Always, 1f, 70, prioritize: true);

        /// <summary>
        /// Thresholds on the commander's real wallet: a total of at least 20, or any single type at
        /// 14 or more, makes NormalSpellcastingAllowed return true before any limit is checked.
        /// </summary>
        private const int TotalEssenceAmountToDisregardLimitsOnNormalSpellCasting = 20;
        private const int EssenceAmountToDisregardLimitsOnNormalSpellCasting = 14;
        /// <summary>
        /// Thresholds for skipping the forecast: a total of at least 35, or at least two types at
        /// 10 or more each, leaves the wallet at current essence only.
        /// </summary>
        private const int TotalEssenceAmountToDisregardEssenceForecast = 35;
        private const int EssenceAmountToDisregardEssenceForecast = 10;
        private const int EssenceTypesNeededToDisregardEssenceForecast = 2;
        /// <summary>
        /// The normal-cast roll passes when UnityEngine.Random.value is below 0.5, so about half
        /// the time.
        /// </summary>
        private const float ChanceToGetToCastNormalSpell = 0.5f;

        /// <summary>
        /// Scratch wallet rebuilt each time spell options are added and handed to every spell
        /// option of that call.
        /// </summary>
        private EssenceWallet _essenceWallet = new EssenceWallet(false);
        /// <summary>
        /// Reused between calls; GetOptions clears it first, so the returned enumerable is this
        /// same list and its contents change on the next call.
        /// </summary>
        private List<IAiOption<IDecisionInput>> _options = new List<IAiOption<IDecisionInput>>();
        
        /// <summary>
        /// One pooled option is taken per listed type on each call; every type must derive from
        /// AbstractBattleCastSpellOption, or the cast in AddSpellOptions throws.
        /// </summary>
        private readonly Type[] SpellOptions = new[]
        {
            typeof(BattleSpellAdvanceOption),
            typeof(BattleSpellAegisOption),
            typeof(BattleSpellApocalypseOption),
            typeof(BattleSpellArcaneBoltOption),
            typeof(BattleSpellArcaneDoorOption),
            typeof(BattleSpellArcaneExplosionOption),
            typeof(BattleSpellArcanePushOption),
            typeof(BattleSpellBitingInsectsOption),
            typeof(BattleSpellBlindHatredOption),
            typeof(BattleSpellBoilingBloodOption),
            typeof(BattleSpellBurstOfStrengthOption),
            typeof(BattleSpellChainLightningOption),
            typeof(BattleSpellChaosStepOption),
            typeof(BattleSpellCloudedVisionOption),
            typeof(BattleSpellDefendOption),
            typeof(BattleSpellDestroyEssenceOption),
            typeof(BattleSpellEntangleOption),
            typeof(BattleSpellEtherealScalesOption),
            typeof(BattleSpellFireballOption),
            typeof(BattleSpellFuryOption),
            typeof(BattleSpellIceBoltOption),
            typeof(BattleSpellInvigorateOption),
            typeof(BattleSpellJusticeOption),
            typeof(BattleSpellLethargyOption),
            typeof(BattleSpellOffenseOption),
            typeof(BattleSpellOnslaughtOption),
            typeof(BattleSpellPacifyOption),
            typeof(BattleSpellPhoenixOption),
            typeof(BattleSpellPoisonCloudOption),
            typeof(BattleSpellRapidFireOption),
            typeof(BattleSpellRejuvenationOption),
            typeof(BattleSpellRuptureOption),
            typeof(BattleSpellSabotageOption),
            typeof(BattleSpellSmokeBombOption),
            typeof(BattleSpellStandFastOption),
            typeof(BattleSpellStrengthenEssenceOption),
            typeof(BattleSpellSwapOption),
            typeof(BattleSpellTempestOption),
        };

        /// <summary>
        /// Normal casting is refused once one spell has been cast while the current troop acts,
        /// unless essence or a lone ally overrides it. At ten casts no spell options are added at
        /// all.
        /// </summary>
        private const int NormalSpellsAllowedPerActiveTroop = 1;
        private const int AnySpellsAllowedPerActiveTroop = 10;

        /// <summary>
        /// Returns an already completed result. Options are produced only when the current
        /// commander slot is not empty and no done-casting entry exists for this team; otherwise
        /// the list is returned empty.
        /// </summary>
        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ICommanderState commander)
        {
            _options.Clear();
            if (!_battleFacade.Commanders.Current.GetIsEmpty() && !IsDoneCasting(commander))
            {
                AddFlairSpellScenarios(_options, commander);
                AddSpellOptions(_options, commander);
            }
            return Async.MakePrecompleted<IEnumerable<IAiOption<IDecisionInput>>>(_options);
        }

        /// <summary>
        /// Scenario options go into the list before the spell options.
        /// </summary>
        private void AddFlairSpellScenarios(ICollection<IAiOption<IDecisionInput>> optionsToAddTo, ICommanderState commander)
        {
            if (_battleFacade.IsQuickBattle)
            {
                return;
            }
            
            { // WallInLastMeleeTroopSpellScenario Option
                var option = _aiPool.Option.Take<WallInLastMeleeTroopSpellScenarioOption>();
                option.Reinitialize(commander);
                optionsToAddTo.Add(option);
            }
            { // RepelIntoExplosiveFungiSpellScenario Option
                var option = _aiPool.Option.Take<RepelIntoExplosiveFungiSpellScenarioOption>();
                option.Reinitialize(commander);
                optionsToAddTo.Add(option);
            }
        }


        private void AddSpellOptions(ICollection<IAiOption<IDecisionInput>> optionsToAddTo, ICommanderState commander)
        {   
            if (commander.SpellsCastDuringCurrentTroop >= AnySpellsAllowedPerActiveTroop)
            {
                return;
            }
            
            // Seeding from the instance seed plus the round plus the acting troop id makes the
            // normal-cast roll repeat for the same troop turn; for example, seed 100, round 3 and
            // troop 7 always seed 110. This reseeds Unity's shared generator.
            UnityEngine.Random.InitState(_battleFacade.InstanceRandomSeed + _battleFacade.Queue.CurrentRound + _battleFacade.Queue.CurrentTroopId);
            // Must run before the loop, since each option is reinitialized with the wallet.
            UpdateEssenceWallet(commander);

            // Computed once, so every spell option gets the same answer and the random roll is
            // drawn at most once per call.
            var normalSpellcastingAllowed = NormalSpellcastingAllowed(commander);
            foreach (var spellOption in SpellOptions)
            {
                var option = (AbstractBattleCastSpellOption) _aiPool.Option.Take(spellOption);
                option.Reinitialize(commander, _essenceWallet, normalSpellcastingAllowed);
                optionsToAddTo.Add(option);
            }
        }

        /// <summary>
        /// Copies the five essence amounts from the commander. When the forecast applies, it walks
        /// the turn queue and adds the essence allied entries would bring.
        /// </summary>
        private void UpdateEssenceWallet(ICommanderState commander)
        {
            _essenceWallet.Clear();
            _essenceWallet.Add(EssenceType.Order, commander.EssenceWallet.Amount(EssenceType.Order));
            _essenceWallet.Add(EssenceType.Creation, commander.EssenceWallet.Amount(EssenceType.Creation));
            _essenceWallet.Add(EssenceType.Chaos, commander.EssenceWallet.Amount(EssenceType.Chaos));
            _essenceWallet.Add(EssenceType.Arcana, commander.EssenceWallet.Amount(EssenceType.Arcana));
            _essenceWallet.Add(EssenceType.Destruction, commander.EssenceWallet.Amount(EssenceType.Destruction));

            // ShouldUseEssenceForecast reads the wallet just filled, which at this point equals
            // the commander's current amounts.
            if (!ShouldUseEssenceForecast(commander))
            {
                return;
            }
            
            // Visits queue entries from index 1 to Count - 2, so entry 0 and the last entry are
            // never read. An enemy in a later round ends the walk. An enemy in the current round
            // that could damage any ally stops it too, keeping whatever was already added.
            var currentRound = _battleFacade.Queue.CurrentRound;
            var round = currentRound;
            var previousRound = currentRound;
            for (var i = 1; i < _battleFacade.Queue.Count - 1; ++i)
            {
                previousRound = round;
                round = _battleFacade.Queue[i].Round;
                
                var troop = _battleFacade.Troops.Get(_battleFacade.Queue[i].Id);
                // Enemy entries never add essence; they only decide whether the walk continues.
                if (troop.TeamId != commander.TeamId)
                {
                    if (round > currentRound)
                    {
                        break;
                    }
                    
                    if (IsInEnemyAttackRange(commander, troop))
                    {
                        return;
                    }
                }
                else
                {
                    // previousRound is the round of the entry visited just before, enemy or ally.
                    // For example, with rounds 3, 3, 4 at indices 1 to 3, the ally at index 3
                    // first adds the commander's per-round essences, then its own.
                    if (round != previousRound)
                    {
                        foreach (var (essence, amount) in commander.Stats.Essences.GetAllEssences())
                        {
                            _essenceWallet.Add(essence, amount);
                        }
                    }
                    
                    foreach (var (essence, amount) in troop.Stats.Essences.GetAllEssences())
                    {
                        _essenceWallet.Add(essence, amount);
                    }
                }
            }
        }

        /// <summary>
        /// Example: 12 arcana, 11 chaos and nothing else totals 23, below 35, but two types are at
        /// 10 or more, so it returns false. With only one enemy left it always returns false.
        /// </summary>
        private bool ShouldUseEssenceForecast(ICommanderState commander)
        {
            if (_battleFacade.Troops.GetAllEnemiesOf(commander.TeamId).Count() == 1)
            {
                return false;
            }
            
            var arcana = _essenceWallet.Amount(EssenceType.Arcana);
            var chaos = _essenceWallet.Amount(EssenceType.Chaos);
            var creation = _essenceWallet.Amount(EssenceType.Creation);
            var destruction = _essenceWallet.Amount(EssenceType.Destruction);
            var order = _essenceWallet.Amount(EssenceType.Order);
            
            if ((arcana + chaos + creation + destruction + order) >= TotalEssenceAmountToDisregardEssenceForecast)
            {
                return false;
            }

            var numHighTypes =
                (arcana < EssenceAmountToDisregardEssenceForecast ? 0 : 1) +
                (chaos < EssenceAmountToDisregardEssenceForecast ? 0 : 1) +
                (creation < EssenceAmountToDisregardEssenceForecast ? 0 : 1) +
                (destruction < EssenceAmountToDisregardEssenceForecast ? 0 : 1) +
                (order < EssenceAmountToDisregardEssenceForecast ? 0 : 1);

            if (numHighTypes >= EssenceTypesNeededToDisregardEssenceForecast)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// True if the enemy can reach any ally and the previewed minimum damage is above zero.
        /// Ranged enemies compare straight distance with their maximum range. Melee enemies compare
        /// path steps with movement plus maximum melee range, skipping allies with no valid path.
        /// </summary>
        private bool IsInEnemyAttackRange(ICommanderState commander, IBattleTroopState enemy)
        {
            foreach (var ally in _battleFacade.Troops.GetAllAlliesOf(commander.TeamId))
            {
                var distance = 0;
                var distanceWeCanIgnore = 0;
                var damageType = DamageType.Invalid;

                if (enemy.GetIsRanged())
                {
                    distance = _battleFacade.Level.Distance(enemy.Position, ally.Position);
                    distanceWeCanIgnore = enemy.Stats.RangedAttack.Range.GetValue().max;
                    damageType = DamageType.Ranged;
                }
                else
                {
                    var path = _battleFacade.Level.PointsInPath(enemy, enemy.Position, ally.Position, BattlePathType.Default);
                    if (!path.GetIsValid())
                    {
                        continue;
                    }
                    
                    // The path includes the starting point, so one is subtracted to count steps.
                    // For example, a 6-point path gives distance 5, which movement 4 plus range 1
                    // just reaches.
                    distance = path.Length - 1;
                    distanceWeCanIgnore = enemy.Stats.Movement.GetValue() + enemy.Stats.MeleeAttack.Range.GetValue().max;
                    damageType = DamageType.Melee;
                }
                
                if (distance > distanceWeCanIgnore)
                {
                    continue;
                }
                
                // Only allies the enemy is sure to hurt count; a minimum of 0 leaves the ally out.
                var attackPreview = _battleFacade.Troops.GetAttackPreview(enemy, ally, damageType);
                if (attackPreview.DamageRange.min > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first decisive check wins. Plenty of essence or a single ally allows casting. The
        /// per-troop or per-round limit forbids it. Saving essence last turn allows it. Otherwise
        /// the seeded 50% roll decides.
        /// </summary>
        private bool NormalSpellcastingAllowed(ICommanderState commander)
        {
            if (EnoughEssenceToSkipChecksOnNormalCasting(commander))
            {
                return true;
            }
            
            if (_battleFacade.Troops.GetAllAlliesOf(commander.TeamId).Count() == 1)
            {
                return true;
            }

            if (commander.SpellsCastDuringCurrentTroop >= NormalSpellsAllowedPerActiveTroop)
            {
                return false;
            }

            if (commander.SpellsCastDuringCurrentBattleRound >= SpellsAllowedPerBattleRound)
            {
                return false;
            }

            if (SavedEssenceLastTurn(commander))
            {
                return true;
            }

            // Reached only when every earlier check was inconclusive, so the random value is drawn
            // only then.
            if (UnityEngine.Random.value >= ChanceToGetToCastNormalSpell)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The per-round cap grows with living troops: 2 to 5 give 1, 6 to 9 give 2, 10 to 14 give
        /// 3, and 15 or 16 give 4. Any other count, including 0, 1 and 17 or more, gives 5.
        /// </summary>
        private int SpellsAllowedPerBattleRound => _battleFacade.Troops.AliveTroops switch
        {
            >= 2 and <= 5 => 1,
            >= 6 and <= 9 => 2,
            >= 10 and <= 14 => 3,
            15 or 16 => 4,
            _ => 5
        };

        private bool IsDoneCasting(ICommanderState commander)
        {
            // Any IsDoneCastingSpellsBlackboardObject carrying this team's id counts as done.
            return (this.Blackboard.GetObjects<IsDoneCastingSpellsBlackboardObject>().FirstOrDefault(o => o.TeamId == commander.TeamId) != null);
        }
        
        private bool SavedEssenceLastTurn(ICommanderState commander)
        {
            // A missing forecast entry for the team counts as not saved.
            var essenceForecast = this.Blackboard.GetObjects<EssenceForecastBlackboardObject>().FirstOrDefault(o => o.TeamId == commander.TeamId);
            if (essenceForecast != null && essenceForecast.SavedLastTurn)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Reads the commander's real wallet, not the forecast one. For example, 6 of each type
        /// totals 30, so it returns true; 13 order and nothing else returns false.
        /// </summary>
        private bool EnoughEssenceToSkipChecksOnNormalCasting(ICommanderState commander)
        {
            var arcana = commander.EssenceWallet.Amount(EssenceType.Arcana);
            var chaos = commander.EssenceWallet.Amount(EssenceType.Chaos);
            var creation = commander.EssenceWallet.Amount(EssenceType.Creation);
            var destruction = commander.EssenceWallet.Amount(EssenceType.Destruction);
            var order = commander.EssenceWallet.Amount(EssenceType.Order);
            
            if ((arcana + chaos + creation + destruction + order) >= TotalEssenceAmountToDisregardLimitsOnNormalSpellCasting)
            {
                return true;
            }
            
            return
                arcana >= EssenceAmountToDisregardLimitsOnNormalSpellCasting ||
                chaos >= EssenceAmountToDisregardLimitsOnNormalSpellCasting ||
                creation >= EssenceAmountToDisregardLimitsOnNormalSpellCasting ||
                destruction >= EssenceAmountToDisregardLimitsOnNormalSpellCasting ||
                order >= EssenceAmountToDisregardLimitsOnNormalSpellCasting;
        }

        /// <summary>
        /// Set only through Configure and null until then.
        /// </summary>
        private IBlackboard Blackboard { get; set; }

        /// <inheritdoc />
        public void Configure(IBlackboard blackboard)
        {
            this.Blackboard = blackboard;
        }
    }
}
