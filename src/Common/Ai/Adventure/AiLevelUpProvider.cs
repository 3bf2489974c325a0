/*
 * Picks a commander's skill automatically whenever a skill-selection command response appears on
 * the facade's command event. It subscribes at injection and unsubscribes in Dispose. Each offered
 * skill is scored by a pooled SkillNeedCalculator, and the score is scaled by the skill's level
 * modifier. The result goes into a pooled CommanderChooseSkillOption, and the highest-scoring
 * option is executed. As an option provider it adds nothing to the regular decision pass.
 */
using System;
using Fennelia.Networking;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Skills;
using Zenject;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class AiLevelUpProvider : IAiOptionProvider<ITeamState>, IDisposable
    {
        private static readonly Async<IEnumerable<IAiOption<IDecisionInput>>> _emptyArray 
            = Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(
                Array.Empty<IAiOption<IDecisionInput>>());
        
        [Inject] private readonly ICommonAdventureFacade _adventureFacade;
        [Inject] private readonly IAiPool _aiPool;

        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ITeamState team)
        {
            return _emptyArray;
        }
        
        /// <summary>
        /// Zenject calls this after field injection, so _adventureFacade is set. Dispose must run
        /// to detach the handler.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            _adventureFacade.Commands.OnCommand += OnCommandExecuted;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnCommand -= OnCommandExecuted;
        }

        private void OnCommandExecuted(ICommandResponse response)
        {
            switch (response)
            {
                case CommanderSkillSelectionCommand.Response sc:
                    HandleCommanderSkillSelection(sc);
                    break;
            }
        }
        
        private void HandleCommanderSkillSelection(CommanderSkillSelectionCommand.Response response)
        {
            ICommanderState commander = _adventureFacade.Commanders.Get(response.CommanderId);
            List<CommanderChooseSkillOption> options = new List<CommanderChooseSkillOption>();
            // Each option keeps the skill, its scaled score and its position in
            // SkillsToChooseFrom.
            options.AddRange(response.SkillsToChooseFrom.Select((SkillReference skill, int index) =>
            {
                SkillNeedCalculator skillNeedCalculator = _aiPool.Calculator.Take<SkillNeedCalculator>();
                skillNeedCalculator.Reinitialize(commander, skill);
                skillNeedCalculator.Calculate();
                CommanderChooseSkillOption option = _aiPool.Option.Take<CommanderChooseSkillOption>();
                AiUtilityScore score = skillNeedCalculator.NeedScore * GetLevelModifier(skill.Level);
                option.Reinitialize(commander.Id, skill, score, index);
                return option;
            }));
            options.ForEach((so) =>
            {
                so.Recalculate();
            });
            // First throws on an empty skill list. OrderByDescending is stable, so on tied scores
            // the earlier-listed skill wins.
            options.OrderByDescending((o) => o.Score)
                .First().Execute();
        }
        
        /// <summary>
        /// Adds 5% for each level above 1: level 1 or lower gives 1.0, and level 3 gives 1 + 2 *
        /// 0.05 = 1.1.
        /// </summary>
        private static float GetLevelModifier(int skillLevel)
        {
            return 1f + (skillLevel > 1 ? (skillLevel - 1) * 0.05f : 0f);
        }
    }
}
