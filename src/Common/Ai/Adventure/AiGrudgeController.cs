/*
 * Raises the grudge an AI-controlled team holds against a team with AI off whenever that team
 * claims a map entity the AI team previously owned. Initialize subscribes to the claim event and
 * Dispose unsubscribes, so the two calls must bracket the controller's lifetime. For each claim,
 * the handler looks up the losing and gaining teams, rejects the pair unless the loser is a
 * non-neutral AI team and the taker has AI off, then adds 0.03 for a town or settlement and 0.01
 * for any other entity. The new value is written by issuing SetTeamAiGrudge rather than by
 * changing team state directly.
 */
using System;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class AiGrudgeController : IAiGrudgeController, IInitializable, IDisposable
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;
        
        public void Initialize()
        {
            _adventureFacade.Commands.OnMapEntityClaimed += HandleMapEntityClaimed;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnMapEntityClaimed -= HandleMapEntityClaimed;
        }

        private void HandleMapEntityClaimed(OnMapEntityClaimedPayload payload)
        {
            var teamTakenFrom = _adventureFacade.Teams.Get(payload.PreviousOwnerTeamId);
            var teamTakingEntity = _adventureFacade.Teams.Get(payload.NewTeamId);
            // The team losing the entity is the one whose grudge grows, so it is passed as the
            // first argument.
            if (!ValidateTeams(teamTakenFrom, teamTakingEntity)) return;

            // Takes arguments team = the team that owns the team you will gain grudge to
            // and teamToGrudge = the team you will gain grudge to
            var entity = _adventureFacade.MapEntities.Get(payload.MapEntityId);
            bool isSettlement = entity.Category == MapEntityCategory.Town ||
                                entity.Category == MapEntityCategory.Settlement;
            // Example: a town taken from a team whose grudge is 0.50 gives 0.53, while any other
            // entity category gives 0.51.
            IncrementGrudge(teamTakenFrom, teamTakingEntity, isSettlement ? 0.03f : 0.01f);
        }

        private bool ValidateTeams(ITeamState team, ITeamState teamToGrudge)
        {
            if (team == null || teamToGrudge == null)
            {
                UnityEngine.Debug.LogWarning($"{nameof(AiGrudgeController)} got invalid team " +
                                 $"when validating grudge {team} and {teamToGrudge}");
                return false;
            }

            if (team.GetIsNeutral()) return false;

            // Only an AI team keeps a grudge, and only against a team whose AI is off. Two AI
            // teams taking from each other add no grudge.
            return team.AiMode != AiMode.Off && teamToGrudge.AiMode == AiMode.Off;
        }

        private void IncrementGrudge(ITeamState team, ITeamState teamToGrudge, float increment)
        {
            // The current grudge is looked up by the taking team's id within the losing team's AI
            // state.
            float result = team.Ai.Grudge.Get(teamToGrudge.Id) + increment;
            // allow exceeding 1 to be able to tell the difference between grudge incremented from capture and caravan
            float cappedResult = Mathf.Min(result, 1.1f);
            _adventureFacade.Commands.SetTeamAiGrudge(team.Id, teamToGrudge.Id, cappedResult);
        }
    }
}
