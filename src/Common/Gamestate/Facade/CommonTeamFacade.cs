/*
 * Exposes one facade over team data for the adventure game state. Turn and round queries go to the
 * turn manager. The team list lives in the adventure state and is searched by Id, and per-team
 * income goes through the state's income registry. Ban checks and commander limits read the loaded
 * map's metadata arrays, and ban edits replace those arrays. The extension class counts human and
 * AI members of partnerships through the facade's own lookups.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Utilities.Criteria;
using static SongsOfConquest.Common.Map.MapFormat;
using UnityEngine;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Gamestate.Level;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.LevelEditor;
using SongsOfConquest.Common.Ai;

namespace SongsOfConquest.Common.Gamestate.Facade
{
	public class CommonTeamFacade : ICommonTeamFacade
	{
		protected readonly IAdventureState _adventureState;
		protected readonly ITeamManager _teamManager;
		private readonly IPlayerManager _playerManager;
		private readonly IAdventureTurnManager _turnManager;
		private readonly IGameCriteriaVariableManager _gameCriteriaVariableManager;

		public CommonTeamFacade(
			IAdventureState adventureState,
			ITeamManager teamManager,
			IPlayerManager playerManager,
			IAdventureTurnManager turnManager,
			IGameCriteriaVariableManager gameCriteriaVariableManager)
		{
			// These three throw ArgumentNullException at construction, so a missing dependency
			// fails here rather than on the first call that uses it.
			_adventureState = adventureState ?? throw new ArgumentNullException(nameof(adventureState));
			_teamManager = teamManager ?? throw new ArgumentNullException(nameof(teamManager));
			_playerManager = playerManager ?? throw new ArgumentNullException(nameof(playerManager));
			_turnManager = turnManager;
			_gameCriteriaVariableManager = gameCriteriaVariableManager;
		}

		/// <summary>
		/// This reads whatever round object the adventure state holds now, so it reflects any round
		/// swapped in by ReplaceRoundData.
		/// </summary>
		public TurnStyle CurrentTurnStyle => _adventureState.RoundData.TurnStyle;

		public bool IsInCurrentTurn(ITeamState team)
		{
			return _turnManager.IsInCurrentTurn(team.Id);
		}

		public bool IsInCurrentTurn(int teamId)
		{
			return _turnManager.IsInCurrentTurn(teamId);
		}

		public bool IsNotInCurrentTurn(int teamId)
		{
			return !_turnManager.IsInCurrentTurn(teamId);
		}

		public bool IsClientAllowedToMakeTurn(int clientId)
		{
			return _turnManager.IsClientAllowedToMakeTurn(clientId);
		}

		public QueryEndTurnResult QueryEndTurn()
		{
			return _turnManager.QueryEndTurn();
		}

		public void SetReadyState(int teamId, bool isReady)
		{
			_turnManager.SetReadyState(teamId, isReady);
		}

		public void SetInBattleState(int teamId, bool isInBattle)
		{
			_turnManager.SetInBattleState(teamId, isInBattle);
		}

		public void PerformEndTurn(AdventureRound preparedNextRound = null)
		{
			_turnManager.PerformEndTurn(preparedNextRound);
		}

		public AdventureTurn GetCurrentTurn()
		{
			return _turnManager.GetCurrentTurn();
		}

		public AdventureTurn GetNextTurn()
		{
			return _turnManager.GetNextTurn();
		}

		public AdventureRound GetRoundData()
		{
			return _adventureState.RoundData;
		}

		/// <summary>
		/// The turn number is read from and written to the adventure state, while CurrentRound just
		/// below comes from the turn manager.
		/// </summary>
		public int CurrentTurn
		{
			get => _adventureState.CurrentTurn;
			set => _adventureState.CurrentTurn = value;
		}

		public int CurrentRound => _turnManager.GetRoundNumber();

		/// <summary>
		/// Flattens the round's turn queue into team states in queue order. A team listed in
		/// several turns appears once per listing, and a queued id with no matching team adds a
		/// null entry.
		/// </summary>
		public List<ITeamState> GetQueueAsTeamStates()
		{
			var result = new List<ITeamState>();
			foreach (var adventureTurn in GetRoundData().TurnQueue)
			{
				foreach (var teamData in adventureTurn.Teams)
				{
					result.Add(Get(teamData.TeamId));
				}
			}

			return result;
		}

		/// <summary>
		/// The turn manager is told about the change even when no team state has this id, so its
		/// turn data is updated either way.
		/// </summary>
		public void SetTeamAliveStatus(int teamId, bool isAlive)
		{
			var teamState = Get(teamId);
			if (teamState != null)
			{
				teamState.IsAlive = isAlive;
			}

			_turnManager.SetTeamAliveStatus(teamId, isAlive);
		}

		public AdventureTurnTeamData GetTurnData(int teamId)
		{
			return _turnManager.GetTurnData(teamId);
		}

		public TeamInteractionState GetTeamInteractionState(int teamId)
		{
			var result = TeamInteractionState.NotYourTurn;

			// The result is dereferenced without a null check, unlike CurrentTeams below, so this
			// must only be called while a current turn exists.
			AdventureTurn currentTurn = _turnManager.GetCurrentTurn();
			AdventureTurnTeamData teamData = null;
			// The linear search stops at the first matching entry; if none matches, teamData stays
			// null and the team is treated as not taking part in this turn.
			foreach (var t in currentTurn.Teams)
			{
				if (t.TeamId == teamId)
				{
					teamData = t;
					break;
				}
			}

			if (teamData != null)
			{
				// It's the player's turn
				if (teamData.IsReadyToEndTurn)
				{
					// Player is ready to end the turn, they're waiting for other players
					result = TeamInteractionState.NotYourTurn;
				}
				else
				{
					// Player is NOT ready to end the turn
					if (currentTurn.Teams.Any(x => x.IsAlive && x.TeamId != teamId && x.IsCurrentlyInBattle))
					{
						// Someone else is in battle, you're waiting
						result = TeamInteractionState.NotYourTurn;
					}
					else
					{
						// No one is in battle, player is free to do things, including ending their turn
						result = TeamInteractionState.CanInteract;
					}
				}
			}
			else
			{
				// All players that are able to act are done, we're on to the next turn
				// Now we're just waiting for AI to do all of its stuff
				if (currentTurn.Teams.Any(x => x.IsAlive && Get(x.TeamId).AiMode != AiMode.OFF))
				{
					// AI is still doing something
					result = TeamInteractionState.MapNoInputOverlay;
				}
				else
				{
					// No AI, it's empty turn, waiting for next one to start
					result = TeamInteractionState.MapNoInput;
				}
			}

			return result;
		}

		public IEnumerable<ITeamState> CurrentTeams
		{
			get
			{
				// The built array is cached on the turn object itself, so the cache lasts only as
				// long as that turn and a new turn builds its own.
				AdventureTurn currentTurn = _turnManager.GetCurrentTurn();

				// Handle null case
				if (currentTurn == null)
				{
					return Array.Empty<ITeamState>();
				}

				// Check cache
				if (currentTurn.TryGetCachedStates(out ITeamState[] cached))
				{
					return cached;
				}

				// Build array
				var teams = currentTurn.Teams;
				// The array keeps the order of currentTurn.Teams, and an id with no matching team
				// leaves a null slot that is cached along with the rest.
				var result = new ITeamState[teams.Count];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = Get(teams[i].TeamId);
				}

				// Cache for future calls
				currentTurn.SetCachedStates(result);

				return result;
			}
		}

		public bool IsBattlefieldOccupied()
		{
			return _adventureState.IsBattlefieldOccupied();
		}

		/// <summary>
		/// Each access copies the team list into a new array. Callers that go through All therefore
		/// allocate every time, and changes to the returned array don't touch the stored list.
		/// </summary>
		public ITeamState[] All => _adventureState.Teams.ToArray();

		public void Add(ITeamState state)
		{
			_adventureState.Teams.Add(state);
		}

		public void Remove(int id)
		{
			// When no team has this id, null is passed to List.Remove, which leaves the list
			// unchanged unless it holds a null entry.
			var teamState = Get(id);
			_adventureState.Teams.Remove(teamState);
		}

		public void Clear()
		{
			_adventureState.Teams.Clear();
		}

		public int Count => _adventureState.Teams.Count;
		/// <summary>
		/// Neutral teams are excluded from both this count and the AI count below, so the two
		/// together can be less than Count.
		/// </summary>
		public int HumanControlledTeamsCount => _adventureState.Teams.Count(team => !team.GetIsNeutral() && !team.IsAiPlayer());

		public int AiControlledTeamsCount => _adventureState.Teams.Count(team => ! team.GetIsNeutral() && team.IsAiPlayer());

		/// <summary>
		/// Linear scan that returns the first team with a matching Id, or null when none matches.
		/// </summary>
		public ITeamState Get(int id)
		{
			return GetFirstWithId(id, _adventureState.Teams);
		}
		
		public bool GetContainsClient(int id, int clientID)
		{
			// An id of -1 means no team and short-circuits before the team manager lookup.
			if (id == -1)
			{
				return false;
			}
			var team = _teamManager.Get(id);
			return team?.ControlledByClient(clientID) == true;
		}

		public int GetClientForTeam(int teamId)
		{
			if (teamId == -1)
			{
				return -1;
			}

			var team = _teamManager.Get(teamId);
			// The result is -1 both for the -1 id and when the team manager has no team with this
			// id; HasClient treats any negative result as no client.
			return team?.Client ?? -1;
		}

		public bool HasClient(int teamId)
		{
			return GetClientForTeam(teamId) >= 0;
		}

		public int GetAliveTeamCount()
		{
			return All.Count(x => x.IsAlive);
		}

		public int GetTeamStateId(StartingTeamInfo startingTeamInfo)
		{
			// Only non-neutral teams are searched. Player1 through Player8 map to indices 0 to 7,
			// and that index is matched against team Ids rather than used as a position. For
			// example, Player3 gives 2, so the result is 2 if a non-neutral team has Id 2, and -1
			// otherwise.
			var teamStates = All.Where(state => state.GetIsNeutral() == false).ToArray();
			int localStateId;
			switch (startingTeamInfo.Team)
			{
				case StartingTeamType.Player1:
					localStateId = 0;
					break;
				case StartingTeamType.Player2:
					localStateId = 1;
					break;
				case StartingTeamType.Player3:
					localStateId = 2;
					break;
				case StartingTeamType.Player4:
					localStateId = 3;
					break;
				case StartingTeamType.Player5:
					localStateId = 4;
					break;
				case StartingTeamType.Player6:
					localStateId = 5;
					break;
				case StartingTeamType.Player7:
					localStateId = 6;
					break;
				case StartingTeamType.Player8:
					localStateId = 7;
					break;
				default:
					localStateId = -1;
					break;
			}
			var teamState = GetFirstWithId(localStateId, teamStates);
			return teamState?.Id ?? -1;
		}

		public Resource GetIncome(int teamId, ResourceType resource)
		{
			var teamIncome = _adventureState.IncomeRegistry.GetTeamIncome(teamId);
			var income = teamIncome.GetIncome(resource);
			var state = GetFirstWithId(teamId, _adventureState.Teams);
			// The registry amount is scaled by the team's income multiple and rounded half away
			// from zero. For example, 5 with a multiple of 1.5 gives 7.5, which becomes 8. The
			// team must exist here, since state is dereferenced without a check.
			income.Amount = (int)Math.Round(income.Amount * state.PlayerSettings.IncomeMultiple, MidpointRounding.AwayFromZero);
			return income;
		}

		public TroopReference[] GetTroopIncome(int teamId)
		{
			var teamIncome = _adventureState.IncomeRegistry.GetTeamIncome(teamId);
			return teamIncome.GetTroopIncome();
		}

		public TroopReference GetTroopIncome(int teamId, int factionIndex, int troopIndex, TroopUpgradeType upgradeType)
		{
			var teamIncome = _adventureState.IncomeRegistry.GetTeamIncome(teamId);
			return teamIncome.GetTroopIncome(factionIndex, troopIndex, upgradeType);
		}

		public void RegisterIncome(int teamId, int uniqueId, IncomeDefinition income, IncomeSourceType incomeType)
		{
			var teamIncome = _adventureState.IncomeRegistry.GetTeamIncome(teamId);
			teamIncome.RegisterIncome(uniqueId, income, incomeType);
		}

		public void UnregisterIncome(int teamId, int uniqueId)
		{
			var teamIncome = _adventureState.IncomeRegistry.GetTeamIncome(teamId);
			teamIncome.UnregisterIncome(uniqueId);
		}

		public bool HasRegisteredIncome(int teamId, int incomeUniqueId)
		{
			var teamIncome = _adventureState.IncomeRegistry.GetTeamIncome(teamId);
			return teamIncome.HasEntry(incomeUniqueId);
		}

		public IncomeRegistryEntry[] GetAllIncomeEntries(int teamId)
		{
			var teamIncome = _adventureState.IncomeRegistry.GetTeamIncome(teamId);
			return teamIncome.AllEntries;
		}

		public (bool isLimited, int maxLevel) CommanderLevelLimit(int teamId)
		{
			AdventureMapMetadata.CommanderLimit limit = null;
			// Only the first limit entry for the team counts. A missing entry or a limit of zero
			// or less means unlimited, returned as (false, -1); a limit of 10 returns (true, 10).
			foreach (var commanderLimit in _adventureState.LevelState.Map.Metadata.CommanderLevelLimits)
			{
				if (commanderLimit.Team == teamId)
				{
					limit = commanderLimit;
					break;
				}
			}

			if (limit == null || limit.Limit <= 0)
			{
				return (false, -1);
			}
			else
			{
				return (true, limit.Limit);
			}
		}

		public bool IsBanned(int teamId, AdventureMapEntities mapEntity, int level = 0)
		{
			// A ban applies when the queried level reaches the ban's level. With a ban at level 2,
			// levels 2 and 3 are banned and level 1 is not. The default level 0 only matches bans
			// set at level 0 or below.
			return _adventureState.LevelState.Map.Metadata.BannedBuildings.Any(bb => bb.Team == teamId && bb.Building == mapEntity && level >= bb.Level);
		}

		public bool IsBanned(int teamId, BuildingReference reference, int level = 0)
		{
			return IsBanned(teamId, reference.Building, level);
		}

		public bool IsBanned(int teamId, IMapEntityBlueprint blueprint, int level = 0)
		{
			// The blueprint's numeric Id is cast straight to the entity enum, so blueprint ids and
			// enum values are expected to line up.
			return IsBanned(teamId, (AdventureMapEntities)blueprint.Id, level);
		}

		public bool IsBanned(int teamId, CommanderReference commanderReference)
		{
			return _adventureState.LevelState.Map.Metadata.BannedCommanders.Any(bc => bc.Team == teamId && bc.Reference == commanderReference);
		}

		public bool IsBanned(int teamId, ResearchTypes research)
		{
			return _adventureState.LevelState.Map.Metadata.BannedResearch.Any(br => br.Team == teamId && br.Research == research);
		}

		public bool IsBanned(int teamId, SkillTypes skill)
		{
			return _adventureState.LevelState.Map.Metadata.BannedSkills.Any(br => br.Team == teamId && br.Skill == skill);
		}

		public void Unban(int teamId, CommanderReference commanderReference)
		{
			// Rebuilds the array without every matching entry, so duplicates left by repeated Ban
			// calls are all removed at once.
			_adventureState.LevelState.Map.Metadata.BannedCommanders = _adventureState.LevelState.Map.Metadata.BannedCommanders.Where(bc => !(bc.Team == teamId && bc.Reference == commanderReference)).ToArray();
		}

		public void Ban(int teamId, CommanderReference commanderReference)
		{
			// Appends without checking for an existing entry, so banning twice stores two records;
			// the metadata array is replaced rather than resized in place.
			var bcList = _adventureState.LevelState.Map.Metadata.BannedCommanders.ToList();
			bcList.Add(new AdventureMapMetadata.BannedCommander(teamId, commanderReference));
			_adventureState.LevelState.Map.Metadata.BannedCommanders = bcList.ToArray();
		}

		public void Unban(int teamId, BuildingReference reference)
		{
			// Matches on building only, so every ban entry for this building is removed whatever
			// its level.
			_adventureState.LevelState.Map.Metadata.BannedBuildings = _adventureState.LevelState.Map.Metadata.BannedBuildings.Where(bb => !(bb.Team == teamId && bb.Building == reference.Building)).ToArray();
		}

		public bool IsInPartnership(int teamId, int otherTeamId)
		{
			return _adventureState.IsInPartnership(teamId, otherTeamId);
		}

		/// <summary>
		/// A partnership counts as alive as soon as one member is alive; the break keeps it from
		/// being added once per living member. Get must find every member id, since team is
		/// dereferenced directly.
		/// </summary>
		public IEnumerable<IPartnershipState> GetAlivePartnerships()
		{
			var allPartnerships = GetAllPartnerships();
			var alivePartnerships = new List<IPartnershipState>();
			foreach (var partnership in allPartnerships)
			{
				foreach (var teamId in partnership.TeamsInPartnership)
				{
					var team = Get(teamId);
					if (team.IsAlive)
					{
						alivePartnerships.Add(partnership);
						break;
					}
				}
			}
			return alivePartnerships;
		}

		public IEnumerable<IPartnershipState> GetAllPartnerships()
		{
			return _adventureState.Partnerships;
		}

		public IPartnershipState GetPartnershipByTeamId(int teamId)
		{
			return _adventureState.GetPartnershipByTeamId(teamId);
		}
		
		public IPartnershipState GetPartnershipByPartnershipId(int partnershipId)
		{
			return _adventureState.GetPartnershipByPartnershipId(partnershipId);
		}

		public void GetNonAggressionPactStatus(int teamA, int teamB, out bool teamAIsFriendly, out bool teamBIsFriendly)
		{
			var firstTeam = Get(teamA);
			// Pacts are stored one-sided per team, so each direction is checked separately and the
			// two results can differ.
			teamAIsFriendly = firstTeam.NonAggressionPacts.Contains(teamB);

			var secondTeam = Get(teamB);
			teamBIsFriendly = secondTeam.NonAggressionPacts.Contains(teamA);
		}

		public int GetCommanderCountLimit(int teamId)
		{
			// A WielderCap of zero or less falls back to 9. The team's limit also defaults to 9
			// and the smaller value wins. For example, WielderCap 6 with no team entry gives
			// min(9, 6) = 6, and WielderCap 0 with a team limit of 5 gives min(5, 9) = 5.
			var mapMax = _adventureState.MapSettings.WielderCap > 0 ? _adventureState.MapSettings.WielderCap : 9;

			if (_adventureState.LevelState.Map.Metadata.CommanderCountLimits == null ||
			    _adventureState.LevelState.Map.Metadata.CommanderCountLimits.Length == 0)
			{
				return mapMax;
			}

			AdventureMapMetadata.CommanderLimit limit = null;
			foreach (var commanderLimit in _adventureState.LevelState.Map.Metadata.CommanderCountLimits)
			{
				if (commanderLimit.Team == teamId)
				{
					limit = commanderLimit;
					break;
				}
			}

			var maxFromTeam = (limit != null && limit.Limit > 0) ? limit.Limit : 9;
			return Mathf.Min(maxFromTeam, mapMax);
		}

		public int GetCommanderReviveLimit(int teamId)
		{
			var limits = _adventureState.LevelState.Map.Metadata.CommanderReviveLimits;
			if (limits == null || limits.Length == 0)
			{
				return 0; // Default: no revive limit
			}

			// FirstOrDefault yields 0 when the team has no entry, and the Max clamps a negative
			// stored limit to 0, so both cases return the default.
			var teamLimit = limits.Where(x => x.Team == teamId).Select(x => x.Limit).FirstOrDefault();
			return Mathf.Max(0, teamLimit); // Ensure non-negative
		}

		public ITeamState Get(StartingTeamType type)
		{
			// Player1 to Player8 go straight to Ids 0 to 7 over all teams, unlike GetTeamStateId,
			// which only searches non-neutral teams. Any other value apart from Unclaimed throws.
			switch (type)
			{
				case StartingTeamType.Unclaimed:
					// Unclaimed takes its team from All through GetRandom; the returned flag is
					// discarded and only the out value is used.
					_ = All.GetRandom(out ITeamState result);
					return result;
				case StartingTeamType.Player1:
					return Get(0);
				case StartingTeamType.Player2:
					return Get(1);
				case StartingTeamType.Player3:
					return Get(2);
				case StartingTeamType.Player4:
					return Get(3);
				case StartingTeamType.Player5:
					return Get(4);
				case StartingTeamType.Player6:
					return Get(5);
				case StartingTeamType.Player7:
					return Get(6);
				case StartingTeamType.Player8:
					return Get(7);
			}

			throw new NotImplementedException($"Missing implementation for {type.ToString()}");
		}

		public bool DoesTeamOwnAddon(int teamId, SongsOfConquest.Addons.Addon addon)
		{
			var team = _teamManager.Get(teamId);
			if (team == null)
			{
				return false;
			}

			// Ownership is decided by the player behind the team's controlling client, and either
			// lookup failing returns false.
			var player = _playerManager.Get(team.Client);
			if (player == null)
			{
				return false;
			}

			// The player's addons are treated as a flag set, and HasFlag is true only when every
			// bit of the requested addon is set.
			return ((SongsOfConquest.Addons.Addon)player.Addons).HasFlag(addon);
		}

		public void ReplaceRoundData(AdventureRound round)
		{
			// The round object is replaced wholesale; CurrentTurnStyle, GetRoundData and
			// GetQueueAsTeamStates all read the new one afterwards.
			_adventureState.RoundData = round;
		}

		public ITeamState GetNeutralTeam()
		{
			// Returns the first neutral team or null, whereas GetNeutralTeamId below throws
			// through First when there is no neutral team.
			foreach (var teamState in _adventureState.Teams)
			{
				if (teamState.GetIsNeutral())
				{
					return teamState;
				}
			}

			return null;
		}

		/// <summary>
		/// The array and list overloads share the same first-match scan, so neither the All copy
		/// nor the stored list needs converting.
		/// </summary>
		private ITeamState GetFirstWithId(int teamId, ITeamState[] teams)
		{
			for (int i = 0; i < teams.Length; i++)
			{
				var team = teams[i];
				if (team.Id == teamId)
				{
					return team;
				}
			}

			return null;
		}

		private ITeamState GetFirstWithId(int teamId, List<ITeamState> teams)
		{
			for (int i = 0; i < teams.Count; i++)
			{
				var team = teams[i];
				if (team.Id == teamId)
				{
					return team;
				}
			}

			return null;
		}

		/// <summary>
		/// First throws InvalidOperationException if no neutral team exists, and each call copies
		/// the team list through All.
		/// </summary>
		public int GetNeutralTeamId => All.First(x => x.GetIsNeutral()).Id;

		public GameCriteriaVariable GetGameVariable(string identifier, int teamId)
		{
			return _gameCriteriaVariableManager.Get(identifier, teamId);
		}
	}

	public static class CommonTeamFacadeExtensions
	{
		/// <summary>
		/// Only partnerships with more than one team are counted, and members are counted once per
		/// partnership they appear in. Get must resolve every member, since its result is
		/// dereferenced.
		/// </summary>
		public static int TotalHumansInPartnership(this ICommonTeamFacade teamFacade)
		{
			return teamFacade.GetAllPartnerships()
			                       .Where(x => x.TeamsInPartnership.Length > 1)
			                       .SelectMany(x => x.TeamsInPartnership.Where(a => teamFacade.Get(a).IsHumanPlayer()))
			                       .Count();
		}

		public static int TotalComputersInPartnership(this ICommonTeamFacade teamFacade)
		{
			return teamFacade.GetAllPartnerships()
				.Where(x => x.TeamsInPartnership.Length > 1)
				.SelectMany(x => x.TeamsInPartnership.Where(a => teamFacade.Get(a).IsAiPlayer()))
				.Count();
		}

		/// <summary>
		/// Counts the human members of the team's partnership, minus the team itself when it is
		/// human. For example, with partnership {1, 2, 3}, teams 1 and 2 human and teamId 1, the
		/// result is 2 - 1 = 1. The Max keeps the result from going below zero.
		/// </summary>
		public static int TotalHumansInPartnership(this ICommonTeamFacade teamFacade, int teamId)
		{
			var teamIsHuman = teamFacade.Get(teamId).IsHumanPlayer();
			var humanCount = teamFacade.GetPartnershipByTeamId(teamId).TeamsInPartnership
			                           .Count(x => teamFacade.Get(x).IsHumanPlayer());
			return Mathf.Max(0, humanCount - (teamIsHuman ? 1 : 0));
		}

		public static int TotalComputersInPartnership(this ICommonTeamFacade teamFacade, int teamId)
		{
			// Mirrors the human count above for AI members, leaving the team itself out when it is
			// AI-controlled.
			var teamIsAi = teamFacade.Get(teamId).IsAiPlayer();
			var aiCount = teamFacade.GetPartnershipByTeamId(teamId).TeamsInPartnership
			                        .Count(x => teamFacade.Get(x).IsAiPlayer());
			return Mathf.Max(0, aiCount - (teamIsAi ? 1 : 0));
		}
	}
}
