/*
 * Rates how much a commander wants a given troop stack, as a clamped need score. Calculate
 * averages four sub-scores: the troop's value against the faction's theoretical maximum, the
 * number of troop specializations, the specialization weights, and how the troop's essences
 * overlap the commander's. It then multiplies the average by a stack-size factor and an
 * upgrade-tier factor. Reinitialize must bind the commander and troop before Calculate is called,
 * and Reset clears them for pooling.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;
using TroopReference = SongsOfConquest.Common.TroopReference;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class TroopNeedCalculator : AbstractPoolableAdventureCalculator,
        IReinitializable<ICommanderState, TroopReference>
    {
        [Inject]
        private ICommonAdventureFacade _adventureFacade;

        [Inject]
        private IFactionLookup _factionLookup;
        
        [Inject]
        private AdventureDecisionInput _decisionInput;
        
        [Inject]
        private TheoreticalMaxTroopValueDecisionInput _theoreticalMaxValue;
        
        private ICommanderState _commander;
        private TroopReference _troop;
        
        public override int InitialPoolCount => 6;
        
        public void Reinitialize(ICommanderState commander, TroopReference troop)
        {
            _commander = commander;
            _troop = troop;
        }
        
        public override void Calculate()
        {
            float score = AiUtilityScore.Average(ValueScore, ModifierScore, SpecializationScore, EssenceScore);
            // The tier factor can push the product above 1, so the clamp keeps it in range.
            // Example: an average of 0.6, a stack factor of 0.5 and a tier of 1.2 give 0.36.
            NeedScore = AiUtilityScore.Clamped(score * StackSizeFactor * TierFactor);
        }
        
        private int TheoreticalMaxValueOfTroopInFaction => _theoreticalMaxValue.Get(_commander).MaxValue;

        private float TierFactor 
        {
            get
            {
                return _troop.UpgradeType switch
                {
                    TroopUpgradeType.Vanilla => 1f,
                    TroopUpgradeType.Upgraded => 1.2f,
                    TroopUpgradeType.SuperUpgraded => 1.4f,
                    _ => 1f,
                };
            }
        }
        
        private float StackSizeFactor
        {
            get
            {
                // The value we're at currently, divided by the max value random encounter
                // produce is the best measure we have.
                int maxTroopSize = _adventureFacade.GetMaxTroopSize(_troop, TroopParentType.Commander, _commander.Id);
                // Example: a max size of 20 becomes 40. A stack of 10 then gives 0.25, and
                // ScaleBetween places it between the minimum factor and 1. Vanilla troops use 0.2
                // and upgraded ones 0.6, so small upgraded stacks lose less.
                maxTroopSize *= 2; // We want flexibility for having good troops.
                float percentInterestingStackSize = (float)_troop.Size / maxTroopSize;
                float minFactor = _troop.UpgradeType == TroopUpgradeType.Vanilla ? 0.2f : 0.6f;;
                return percentInterestingStackSize.ScaleBetween(minFactor, 1.0f);
            }
        }
        
        /// <summary>
        /// The troop's value is divided by the best troop value for the commander's faction, then
        /// placed in 0.1..1 so even weak troops keep some score.
        /// </summary>
        private float ValueScore => ((float)_factionLookup.GetTroopValue(_troop) / TheoreticalMaxValueOfTroopInFaction).ScaleBetween(0.1f, 1.0f);

        /// <summary>
        /// Each applicable specialization adds 0.1, between a floor of 0.5 and a cap of 1. Zero to
        /// five specializations all give 0.5, eight give 0.8, and ten or more give 1.
        /// </summary>
        private float ModifierScore => Mathf.Clamp(NumOfRelevantModifiers() * 0.1f, 0.5f, 1f);

        private float SpecializationScore
        {
            get
            {
                float score = 0f;
                foreach (var bacteria in GetApplicableSpecializations())
                {
                    score += GetSpecializationScore(bacteria);
                }
                // The summed weights are clamped to 0..1 before being scaled into 0.5..1. For
                // example, ForestSight plus ArtifactSight sum to 0.25.
                return Mathf.Clamp01(score).ScaleBetween(0.5f, 1f);
            }
        }
        
        private float EssenceScore
        {
            get
            {
                var unitDefinition = _factionLookup.GetUnit(_troop);
                // The score starts at 0.5, so a troop sharing no essence with the commander still
                // scores mid-range. Each primary essence the unit has adds 0.3 and each secondary
                // one adds 0.15. One primary and one secondary match give 0.95, which is placed in
                // 0.7..1 after the clamp.
                var score = 0.5f;
                AiCommanderExtensions.CalculatePrimaryAndSecondaryEssenceTypes(_commander, out _, out var primaryE, out var secondaryE);
                
                foreach (var type in primaryE)
                {
                    if (unitDefinition.Stats.Essences.GetValue(type) > 0)
                    {
                        score += 0.3f;
                    }
                }

                foreach (var type in secondaryE)
                {
                    if (unitDefinition.Stats.Essences.GetValue(type) > 0)
                    {
                        score += 0.15f;
                    }
                }
                
                foreach (var type in secondaryE)
                {
                    if (!(primaryE.Contains(type) || secondaryE.Contains(type)) && unitDefinition.Stats.Essences.GetValue(type) > 0)
                    {
                        score += 0.05f;
                    }
                }

                return Mathf.Clamp01(score).ScaleBetween(0.7f, 1f);
            }
        }

        private float GetSpecializationScore(BacteriaReference bacteria)
        {
            // Bacteria types not listed weigh 0, so they count toward ModifierScore but not here.
            return bacteria.BacteriaType switch
            {
                BacteriaTypes.BehemothCraving => 0.2f,
                BacteriaTypes.DestructiveRampage => 0.2f,
                BacteriaTypes.HarvesterFury => 0.2f,
                BacteriaTypes.ForestSight => 0.15f,
                BacteriaTypes.TownRepairer => 0.2f,
                BacteriaTypes.MountainSight => 0.18f,
                BacteriaTypes.PrimarySight => 0.18f,
                BacteriaTypes.RuinSight => 0.18f,
                BacteriaTypes.PropertySight => 0.15f,
                BacteriaTypes.ArtifactSight => 0.1f,
                BacteriaTypes.GoblinSight => 0.1f,
                BacteriaTypes.TownSight => 0.1f,
                BacteriaTypes.MountainLairSight => 0.1f,
                _ => 0f
            };
        }
        
        /// <summary>
        /// Asks the facade for the commander's troop inventory view of this troop and reports
        /// whether it has space. It plays no part in the need score.
        /// </summary>
        public bool HasRoom()
        {
            var inventory = _adventureFacade.GetShallowTroopInventory(_commander.Id, TroopParentType.Commander, _troop);
            return inventory.HasRoom;
        }
        
        private int NumOfRelevantModifiers()
        {
            // Counts the same specialization sequence that SpecializationScore sums, enumerating
            // it again.
            return GetApplicableSpecializations().Count();
        }
        
        private IEnumerable<BacteriaReference> GetApplicableSpecializations()
        {
            return _decisionInput.CommanderSpecialization.GetTroopSpecializations(_commander);
        }
        
        public override void Reset()
        {
            base.Reset();
            _commander = null;
            // Clearing the troop to default keeps the pooled instance from holding the previous
            // troop.
            _troop = default;
        }
    }
}
