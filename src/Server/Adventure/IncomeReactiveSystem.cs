/*
 * Gives each living, non-neutral team its income at most once per round, starting from round 1.
 * Income is given on turn changes and turn-style updates. GiveIncome first queues resource
 * requests, then recruitment pool requests, into a shared list, then sends them in that order and
 * clears the list.
 */
using Fennelia.MapGenerator.Common;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.ServerSystem;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Server.Adventure
{
	public class IncomeReactiveSystem : AbstractReactiveSystem
	{
		private List<Fennelia.Networking.ICommandRequest> _requests = new List<Fennelia.Networking.ICommandRequest>();
		private IServerAdventureFacade _adventureFacade;
		private Fennelia.Networking.Commands.IServerCommandProcessor _commandProcessor;
		/// <summary>
		/// Ids of teams already paid this round; cleared only when an end-turn response starts a
		/// new round.
		/// </summary>
		private ISet<int> _teamsThatHaveReceivedIncomeThisRound;
		private SongsOfConquest.Common.Economy.ResourceType[] _allResourceTypes;

		public IncomeReactiveSystem(IServerAdventureFacade adventureFacade, Fennelia.Networking.Commands.IServerCommandProcessor commandProcessor)
		{
			_adventureFacade = adventureFacade;
			_commandProcessor = commandProcessor;
			_teamsThatHaveReceivedIncomeThisRound = new HashSet<int>();
			_allResourceTypes = (SongsOfConquest.Common.Economy.ResourceType[])System.Enum.GetValues(typeof(SongsOfConquest.Common.Economy.ResourceType));
		}

		public override void HandleResponseExecuted(Fennelia.Networking.ICommandResponse r)
		{
			// Don't give income at the start
			if (_adventureFacade.Teams.CurrentRound <= 0)
			{
				return;
			}

			if (r is EndAdventureTurnCommand.Response endTurnResponse)
			{
				HandleEndAdventureTurnCommand(endTurnResponse);
			}
			else if (r is UpdateAndResortTurnStyleCommand.Response updateTurnStyleCommand)
			{
				HandleUpdateTurnStyleCommand(updateTurnStyleCommand);
			}
		}

		private void HandleEndAdventureTurnCommand(EndAdventureTurnCommand.Response endTurnResponse)
		{
			if (endTurnResponse.IsNewRound)
			{
				_teamsThatHaveReceivedIncomeThisRound.Clear();
			}
			// The active team just changed, it might not be a new round.
			// give active team their income.
			foreach (var team in _adventureFacade.Teams.CurrentTeams)
			{
				GiveIncome(team);
			}
		}

		private void HandleUpdateTurnStyleCommand(UpdateAndResortTurnStyleCommand.Response response)
		{
			// have to give income here to account for the first round of sequential styles
			foreach (var team in _adventureFacade.Teams.CurrentTeams)
			{
				GiveIncome(team);
			}
		}

		private void GiveIncome(ITeamState team)
		{
			// HashSet.Add returns false for a team already paid, so a second trigger in the same
			// round returns early without queuing anything.
			if (team.GetIsNeutral() || !team.IsAlive || !_teamsThatHaveReceivedIncomeThisRound.Add(team.Id))
			{
				return;
			}
			GenerateResourcesForTeam(team.Id);
			
			GenerateTroopsForTeam(team.Id);

			foreach (Fennelia.Networking.ICommandRequest request in _requests)
			{
				_commandProcessor.ProcessServerRequest(request);
			}
			_requests.Clear();
		}

		private void GenerateTroopsForTeam(int teamId)
		{
			// generate troops from buildings
			var ownedEntities = _adventureFacade.MapEntities.GetAllOwnedEntities(teamId);
			foreach (IMapEntity entity in ownedEntities)
			{

				if (entity.TryGetComponent(out ITownRecruitmentPoolComponent recruitment))
				{
					// Entities with an empty income list add no request; otherwise there is one
					// request per entity covering all its incomes.
					if (recruitment.AllIncomes.Length == 0)
					{
						continue;
					}
					var request = new SongsOfConquest.Common.Economy.AddRecruitmentPoolCommand.Request(recruitment.AllIncomes.Select(r => new TroopReference(r.FactionIndex, r.UnitIndex, r.Size, r.UpgradeType)).ToList(), entity.Id);
					_requests.Add(request);
				}
			}
		}

		private void GenerateResourcesForTeam(int teamId)
		{			
			// Every resource type starts at zero, so the += below never meets a missing key.
			var resourceMap = _allResourceTypes.ToDictionary(t => t, t => 0);

			// tally up the different resource types
			var incomes = _adventureFacade.Teams.GetAllIncomeEntries(teamId);
			var multiple = _adventureFacade.Teams.Get(teamId).PlayerSettings.IncomeMultiple;
			foreach (var income in incomes)
			{
				foreach (var group in income.Income.Resources.GroupBy(x => x.Type))
				{
					foreach (var res in group)
					{
						resourceMap[res.Type] += res.Amount;
					}
				}
			}

			// generate resoource income from what was tallied
			foreach (var resource in resourceMap)
			{
				// Types that total zero or less are skipped, so no request is sent for them.
				if (resource.Value <= 0)
				{
					continue;
				}			
				
				// The total is scaled by the team's multiple and rounded half away from zero. For
				// example, 5 at 1.5 gives 7.5, which becomes 8, and 3 at 0.5 gives 1.5, which
				// becomes 2.
				var adjustedAmount = (int)System.Math.Round(resource.Value * multiple, System.MidpointRounding.AwayFromZero);

				var request = new SongsOfConquest.Common.Adventure.AddResourceCommand.Request(teamId, resource.Key, adjustedAmount, SongsOfConquest.Common.Adventure.ResourceOrigin.Income);
				_requests.Add(request);
			}
		}
	}
}
