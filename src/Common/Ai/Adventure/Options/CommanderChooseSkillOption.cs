using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Skills;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    /// <summary>
    /// Option to pick one skill for a commander, scored by a SkillNeedCalculator.
    /// </summary>
    public class CommanderChooseSkillOption : PoolableAdventureOption,
        IReinitializable<ICommanderState, SkillReference>,
        IAiOptionDebugDetails
    {
        [Inject]
        private IAiFactoryCollection _aiFactory;

        [Inject]
        private ICommonAdventureFacade _adventureFacade;

        private ICommanderState _commander;
        private SkillReference _skill;
        private SkillNeedCalculator _skillNeed;
        public override int TeamId => _adventureFacade.Commanders.Get(_commander.Id).TeamId;
        public override string Name => "Choose Skill " + PrettyDebug(_skill);
        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
        public override int InitialPoolCount => 3;
        
        public void Reinitialize(ICommanderState commander, SkillReference skill)
        {
            _presetScore = null;
            _commander = commander;
            _skill = skill;
            // The base is reset here because this class's own Reset is empty.
            base.Reset();
            // The calculator is created once per pooled option and reused after that.
            _skillNeed ??= _aiFactory.Calculator.Create<SkillNeedCalculator>() as SkillNeedCalculator;
            _skillNeed.Reinitialize(_commander, _skill);
        }
        
        /// <summary>
        /// Score given by the level-up provider: the skill need with the bonus for the skill's
        /// level. Null when the option was set up without one.
        /// </summary>
        private AiUtilityScore? _presetScore;

        /// <summary>
        /// Position of the skill in the list of skills offered to the commander.
        /// </summary>
        private int _skillIndex;

        /// <summary>
        /// Sets up the option for one of the skills offered at a level-up, with the score the
        /// provider worked out for it.
        /// </summary>
        public void Reinitialize(int commanderId, SkillReference skill, AiUtilityScore score, int skillIndex)
        {
            Reinitialize(_adventureFacade.Commanders.Get(commanderId), skill);
            _presetScore = score;
            _skillIndex = skillIndex;
        }

        /// <summary>
        /// The preset score when one was given, else the score of the considerations.
        /// </summary>
        public override float Score => _presetScore ?? base.Score;

        /// <summary>
        /// Builds and calculates the considerations at once, without waiting between frames.
        /// </summary>
        public void Recalculate()
        {
            var steps = Fennelia.UtilityAI.Core.Coroutines.Flatten(EvaluateConsiderations());
            while (steps.MoveNext())
            {
            }
        }

        protected override void InitConsiderations()
        {
            Consider("Score", (_) =>
            {
                // The skill need is recalculated on each evaluation, not cached.
                var calc = TakeCalculation();
            
                _skillNeed.Calculate();
                calc.Score = _skillNeed.NeedScore;
            
                return calc;
            });
        }
        
        public override Async Execute()
        {
            _adventureFacade.Commands.ChooseCommanderSkill(_commander.Id, _skill);
            return Async.MakePrecompleted();
        }

        public override IAiConsideration Consider(string description, System.Func<AdventureDecisionInput, UtilityCalculation> func = null)
        {
            // Considerations come from the factory pool rather than new instances.
            var consideration = _aiFactory.Consideration.Create<Consideration>() as Consideration;
            consideration.Reinitialize(func);
            consideration.DebugName = description;
            Considerations.Add(consideration);
            return consideration;
        }
        
        public override void Reset()
        {
        }
    }
}
