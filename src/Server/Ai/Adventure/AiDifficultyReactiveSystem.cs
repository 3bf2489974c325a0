/*
 * Gives AI-controlled teams their difficulty bonuses each time an adventure turn ends. For each
 * living, non-neutral team in the new turn, it sends server requests that grant extra gold and
 * resources in proportion to the team's own income. It also keeps the permanent
 * DywellingHapnessIncrease and FasterProgress bacteria on a team while that team is AI-run above
 * Simple difficulty, and removes them otherwise. Every change goes through the server command
 * processor rather than editing state.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.ServerSystem;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using System;
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.Bacterias;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Ai.Adventure
{
    public class AiDifficultyReactiveSystem : AbstractReactiveSystem
    {
        /// <summary>
        /// Number of rounds before the extra income reaches full strength.
        /// </summary>
        private const int ExtraIncomeFadeInTurns = 2;

        private IServerAdventureFacade _adventureFacade;
        private IServerCommandProcessor _commandProcessor;

        private ResourceType[] _allResourceTypes;

        public AiDifficultyReactiveSystem (IServerAdventureFacade adventureFacade, IServerCommandProcessor commandProcessor)
        {
            _adventureFacade = adventureFacade;
            _commandProcessor = commandProcessor;
            // Cached once: every ResourceType value, used to seed the income totals and to loop
            // over when paying out.
            _allResourceTypes = (ResourceType[])Enum.GetValues(typeof(ResourceType));
        }

        public override void HandleResponseExecuted(ICommandResponse r)
        {
            // Only turn-end responses trigger anything; other responses are ignored.
            if (r is EndAdventureTurnCommand.Response turnEndResponse)
            {
                // Give extra income to AIs based on their difficulty level.
                foreach (var turnTeam in turnEndResponse.NewTurn.Teams)
                {
                    if (turnTeam.IsAlive) {
                        var team = _adventureFacade.Teams.Get(turnTeam.TeamId);
                        // Neutral teams are skipped entirely. Human teams still go through the
                        // checks, so any AI bacteria they carry get removed.
                        if (!team.GetIsNeutral()) {
                            GiveSupplementaryIncome(turnTeam.TeamId);
                            CheckAIDwellingIncrease(turnTeam.TeamId);
                            CheckAIExperience(turnTeam.TeamId);
                        }
                    }
                }
            }
        }

        private void CheckAIDwellingIncrease(int teamId) {
            var selectedTeam = _adventureFacade.Teams.Get(teamId);
            var aiBacteria = selectedTeam.Bacterias.FirstOrDefault(x => x.BacteriaType == BacteriaTypes.DywellingHapnessIncrease);
            // Adding the bacteria only when it is missing keeps a single copy across turns. A team
            // switched to no AI, or to Simple, loses it at the next turn end.
            if (selectedTeam.AiMode != AiMode.None && selectedTeam.AiDifficulty != AiDifficulty.Simple) {
                if (aiBacteria == null) {
                    _commandProcessor.ProcessServerRequest(new AddAdventureBacteriaCommand.Request(teamId, selectedTeam.GetType(), BacteriaTypes.DywellingHapnessIncrease, new BacteriaDuration(BacteriaDurationType.Permanent)));
                }
            } else {
                if (aiBacteria != null) {
                    _commandProcessor.ProcessServerRequest(new RemoveAdventureBacteriaCommand.Request(teamId, selectedTeam.GetType(), aiBacteria));
                }
            }
        }

        private void CheckAIExperience(int teamId) {
            var selectedTeam = _adventureFacade.Teams.Get(teamId);
            var aiBacteria = selectedTeam.Bacterias.FirstOrDefault(x => x.BacteriaType == BacteriaTypes.FasterProgress);
            // Same rule as the dwelling bacteria: add it once while the team is eligible, and
            // remove it when the team is not.
            if (selectedTeam.AiMode != AiMode.None && selectedTeam.AiDifficulty != AiDifficulty.Simple) {
                if (aiBacteria == null) {
                    _commandProcessor.ProcessServerRequest(new AddAdventureBacteriaCommand.Request(teamId, selectedTeam.GetType(), BacteriaTypes.FasterProgress, new BacteriaDuration(BacteriaDurationType.Permanent)));
                }
            } else {
                if (aiBacteria != null) {
                    _commandProcessor.ProcessServerRequest(new RemoveAdventureBacteriaCommand.Request(teamId, selectedTeam.GetType(), aiBacteria));
                }
            }
        }

        private void GiveSupplementaryIncome(int teamId)
        {
            var team = _adventureFacade.Teams.Get(teamId);
            // Human teams get no extra income.
            if (team.AiMode == AiMode.None) {
                return;
            }

            var isCampaign = _adventureFacade.Level.StartInfo.Mode == AdventureGameMode.Campaign;

            // A difficulty other than Simple or Fair makes these calls throw
            // ArgumentOutOfRangeException.
            var extraGoldMultiplier = team.AiDifficulty.ExtraGoldIncomePercentage(isCampaign);
            var extraResourceMultiplier = team.AiDifficulty.ExtraResourcesIncomePercentage(isCampaign);

            // Slowly increase extra percentage income from round 0 (No extra income) to round ExtraIncomeFadeInTurns (full extra income)
            var extraIncomeFadeInMultiplier = UnityEngine.Mathf.Clamp01(_adventureFacade.Teams.CurrentRound / (float)ExtraIncomeFadeInTurns);
            // For example, a Fair skirmish team in round 1 gets 0.5 × 0.5 = 25% extra.
            extraGoldMultiplier *= extraIncomeFadeInMultiplier;
            extraResourceMultiplier *= extraIncomeFadeInMultiplier;
            
            // Starting every type at 0 means the += below never meets a missing key, and types
            // with no income stay at 0.
            var resourceDict = _allResourceTypes.ToDictionary(t => t, _ => 0);

            // Income from all of the team's entries is summed per resource type.
            var incomeEntries = _adventureFacade.Teams.GetAllIncomeEntries(team.Id);
            foreach (var regEntry in incomeEntries) {
                foreach (var resource in regEntry.Income.Resources) {
                    resourceDict[resource.Type] += resource.Amount;
                }
            }

            foreach (var resourceType in _allResourceTypes) {
                // For example, 1000 gold income for a Fair campaign team in round 3 gives 1000 ×
                // 0.1 = 100 extra gold.
                var income = resourceType == ResourceType.Gold ? Mathf.RoundToInt(resourceDict[resourceType] * extraGoldMultiplier) : Mathf.RoundToInt(resourceDict[resourceType] * extraResourceMultiplier);
                // Simple difficulty, round 0 and resource types with no income all round to 0, so
                // no request is sent for them.
                if (income <= 0) {
                    continue;
                }
                
                // One AddResourceCommand request is sent per resource type, tagged as income.
                _commandProcessor.ProcessServerRequest(new AddResourceCommand.Request(team.Id, resourceType, income, ResourceOrigin.Income));
            }
        }
    }
}
