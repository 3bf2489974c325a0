/*
 * Scores how much recruiting at a given map entity would serve a commander, keyed by the commander
 * id and entity id pair. Create resolves both ids. GetScore then chains through the army
 * recruitment input, which picks a candidate army, and an army need calculator taken from the AI
 * pool, which rates that army for the commander; the result is wrapped in Data.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class CommanderRecruitmentScoreAtEntityDecisionInput :
        AbstractDecisionInputCache<(int commanderId, int entityId), CommanderRecruitmentScoreAtEntityDecisionInput.Data>
    {
        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        [Inject]
        private IAiPool _aIPool;
        [Inject] 
        private ArmyRecruitmentDecisionInput _armyRecruitmentDecisionInput;

        public CommanderRecruitmentScoreAtEntityDecisionInput(List<IInvalidationPolicy<(int commanderId, int entityId)>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {

        }

        protected override Data Create((int commanderId, int entityId) key)
        {
            ICommanderState commander = _adventureFacade.Commanders.Get(key.commanderId);
            IMapEntity entity = _adventureFacade.MapEntities.Get(key.entityId);

            return new Data(GetScore(commander, entity));
        }
        private float GetScore(ICommanderState commander, IMapEntity entity)
        {
            var entityResults = _armyRecruitmentDecisionInput.Get(commander, entity);
            // When the recruitment input found no new army the score is 0, so entities with
            // nothing to recruit rate as worthless rather than failing.
            if (!entityResults.FoundNewArmy)
            {
                return 0;
            }

            var calculator = _aIPool.Calculator.Take<ArmyNeedCalculator>();
            // Reinitialize must come before Calculate, and NeedScore is read only after both; the
            // result is cast down to float.
            calculator.Reinitialize(commander, entityResults.SelectedArmy);
            calculator.Calculate();

            return (float)calculator.NeedScore; 
        }
        public class Data
        {
            public readonly float RecruitmentScore;
            public Data(float recruitmentScore)
            {
                RecruitmentScore = recruitmentScore;
            }
        }
    }
}
