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
            _commander = commander;
            _skill = skill;
            // The base is reset here because this class's own Reset is empty.
            base.Reset();
            // The calculator is created once per pooled option and reused after that.
            _skillNeed ??= _aiFactory.Calculator.Create<SkillNeedCalculator>() as SkillNeedCalculator;
            _skillNeed.Reinitialize(_commander, _skill);
        }
        
        protected override void InitConsiderations()
        {
            Consider("Score", (_) =>
            {
                // The skill need is recalculated on each evaluation, not cached.
                var successors = TakeCalculation();
            
                _skillNeed.Calculate();
                successors.Score = _skillNeed.NeedScore;
            
                return successors;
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
