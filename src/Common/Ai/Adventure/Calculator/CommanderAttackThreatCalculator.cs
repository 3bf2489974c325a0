/*
 * Turns a threat assessment of an attack target into a need score and multiplier for the utility
 * AI. Each Reinitialize overload gets a ThreatLevelPayload from a different source: a map entity,
 * a defending commander or a bare troop list. Calculate then maps that payload to a score band.
 * Only the commander overload keeps a defender, and the defender alone decides the neutral-target
 * penalty and the 1.1 bonus.
 */
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using ThreatLevel = SongsOfConquest.Common.ThreatLevel;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class CommanderAttackThreatCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ICommanderState, IMapEntity>
    {
        private ICommonAdventureFacade _adventureFacade;
        private MapEntityDefenseDecisionInput _entityDefenseDecisionInput;
        private CommanderThreatDecisionInput _commanderThreatDecisionInput;
        
        private ICommanderState _attackingCommander;
        private ICommanderState _defendingCommander;
        private ThreatLevelPayload _threatLevel;

        public CommanderAttackThreatCalculator(ICommonAdventureFacade adventureFacade, MapEntityDefenseDecisionInput entityDefenseDecisionInput, CommanderThreatDecisionInput commanderThreatDecisionInput)
        {
            _adventureFacade = adventureFacade;
            _entityDefenseDecisionInput = entityDefenseDecisionInput;
            _commanderThreatDecisionInput = commanderThreatDecisionInput;
        }

        public void Reinitialize(ICommanderState commander, IMapEntity mapEntityToAttack)
        {
            _attackingCommander = commander;
            // Cleared so that a defender left over from an earlier pooled use cannot affect
            // IsNeutral or the 1.1 multiplier.
            _defendingCommander = null;
            var threatPayload = _entityDefenseDecisionInput.Get(commander, mapEntityToAttack);
            // Uses the highest threat among the entity's defences as the threat for the whole
            // attack.
            _threatLevel = threatPayload.HighestThreat;
        }

        public void Reinitialize(ICommanderState commander, ICommanderState defendingCommander)
        {
            _attackingCommander = commander;
            _defendingCommander = defendingCommander;
            _threatLevel = _commanderThreatDecisionInput.Get(commander, defendingCommander).Threat;
        }

        public void Reinitialize(ICommanderState commander, TroopReference[] troopsToAttack)
        {
            _attackingCommander = commander;
            // A plain troop list has no defending commander, so the target counts as neutral.
            _defendingCommander = null;
            _threatLevel = _adventureFacade.Commanders.GetThreatLevel(troopsToAttack, _attackingCommander.Id);
        }
        
        public override void Calculate()
        {
            NeedScore = ThreatLevelCalculation.Item1.Clamp01();
            NeedMultiplier = ThreatLevelCalculation.Item2;
        }
        
        private (AiUtilityScore, float) ThreatLevelCalculation
        {
            get
            {
                AiUtilityScore score;
                float multiplier = 1f;
                // Any attack the payload does not mark as an instant battle victory is discarded
                // with multiplier 0, before the threat level is even looked at.
                if(!_threatLevel.wouldResultInInstantBattleVictory)
                {
                    score = AiUtilityScore.Discard;
                    multiplier = 0f;
                }
                else
                {
                    switch(_threatLevel.threatLevel)
                    {
                        case ThreatLevel.Insignificant: case ThreatLevel.Simple:
                            score = AiUtilityScore.Always;
                            break;
                        case ThreatLevel.Fair:
                            score = AiUtilityScore.VeryOften;
                            break;
                        case ThreatLevel.Risky:
                        case ThreatLevel.Worthy:
                            score = AiUtilityScore.Often;
                            break;
                        // Challenging falls through to Overwhelming. Against a neutral target the
                        // attack is discarded. Against a commander with troops it scores
                        // Sometimes, and the multiplier becomes 1 × 1.1 = 1.1 after the bonus
                        // below.
                        case ThreatLevel.Challenging:
                        
                        case ThreatLevel.Overwhelming:
                            score = IsNeutral() ? AiUtilityScore.Discard : AiUtilityScore.Sometimes;
                            multiplier = IsNeutral() ? 0f : 1f;
                            break;
                        // Unlisted threat levels are discarded with multiplier 0.
                        default:
                            score = AiUtilityScore.Discard;
                            multiplier = 0f;
                            break;
                    }
                }
                
                // The ?? is evaluated before ?:, so a missing or empty defender gives ×1 and a
                // defender with troops gives ×1.1. For example, a Fair attack on a commander with
                // troops yields (VeryOften, 1.1). A discard stays at 0 either way.
                multiplier *= _defendingCommander?.GetIsEmpty() ?? true ? 1f : 1.1f;
                
                return (score, multiplier);
            }
        }

        /// <summary>
        /// A target is neutral when there is no defending commander or that commander is empty.
        /// </summary>
        private bool IsNeutral()
        {
            return _defendingCommander?.GetIsEmpty() ?? true;
        }
    }
}
