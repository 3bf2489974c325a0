/*
 * Declares the per-team interaction states and the team-level facade. The facade covers turn and
 * round progression, the team registry, how clients map to teams, income registration, bans,
 * partnerships, non-aggression pact answers and per-team commander limits. Turn data is read
 * through GetCurrentTurn, GetNextTurn and GetRoundData. PerformEndTurn optionally takes an already
 * prepared next round, and ReplaceRoundData takes a round directly. Almost every query takes an
 * int team id.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
	using System.Collections.Generic;
	using Fennelia.Utilities.Criteria;
	using SongsOfConquest.Addons;
	using SongsOfConquest.Common.Economy;
	using SongsOfConquest.Common.Entities;
	using SongsOfConquest.Common;
	using SongsOfConquest;

	/// <summary>
	/// The five named states take implicit values 0 to 4 in declaration order: AITurn is 0,
	/// NotYourTurn 1, SimTurnCannotBattle 2, FullyInteractive 3 and SimTurnLocked 4.
	/// default(TeamInteractionState) is therefore AITurn.
	/// </summary>
	public enum TeamInteractionState
	{
		AITurn,
		NotYourTurn,
		SimTurnCannotBattle,
		FullyInteractive,
		/// <summary>
		/// Simultaneous turn in which the team may not act at all.
		/// </summary>
		SimTurnLocked,
		/// <summary>
		/// These three are aliases: CanInteract equals FullyInteractive (3), MapNoInputOverlay
		/// equals AITurn (0) and MapNoInput equals NotYourTurn (1). A switch cannot list an alias
		/// and its target as separate cases, and ToString on such a value may print either name.
		/// </summary>
		CanInteract = FullyInteractive,
		MapNoInputOverlay = AITurn,
		MapNoInput = NotYourTurn,
	}
	public interface ICommonTeamFacade
	{
		TurnStyle CurrentTurnStyle{ get; }
		bool IsInCurrentTurn(ITeamState team);
		bool IsInCurrentTurn(int teamId);
		bool IsNotInCurrentTurn(int teamId);
		bool IsClientAllowedToMakeTurn(int clientId);
		QueryEndTurnResult QueryEndTurn();
		void SetReadyState(int teamId, bool isReady);
		void SetInBattleState(int teamId, bool isInBattle);
		/// <summary>
		/// preparedNextRound defaults to null, so callers may end a turn without supplying the next
		/// round.
		/// </summary>
		void PerformEndTurn(AdventureRound preparedNextRound = null);
		AdventureTurn GetCurrentTurn();
		AdventureTurn GetNextTurn();
		AdventureRound GetRoundData();

		/// <summary>
		/// CurrentTurn can be set through the facade, while CurrentRound can only be read.
		/// </summary>
		int CurrentTurn { get; set; }
		int CurrentRound { get; }
		List<ITeamState> GetQueueAsTeamStates();
		void SetTeamAliveStatus(int teamId, bool isAlive);
		AdventureTurnTeamData GetTurnData(int teamId);
		TeamInteractionState GetTeamInteractionState(int teamId);
		IEnumerable<ITeamState> CurrentTeams { get; }
		bool IsBattlefieldOccupied();

		ITeamState[] All { get; }
		void Add(ITeamState state);
		void Remove(int id);
		void Clear();

		int Count { get; }
		int HumanControlledTeamsCount { get; }
		int AiControlledTeamsCount { get; }

		ITeamState Get(int id);
		bool GetContainsClient(int id, int clientID);
		int GetClientForTeam(int teamId);
		bool HasClient(int teamId);
		
		int GetAliveTeamCount();

		int GetTeamStateId(StartingTeamInfo startingTeamInfo);
		ITeamState Get(StartingTeamType type);

		Resource GetIncome(int teamId, ResourceType resource);
		TroopReference[] GetTroopIncome(int teamId);
		TroopReference GetTroopIncome(int teamId, int factionIndex, int troopIndex, TroopUpgradeType upgradeType); 
		
		/// <summary>
		/// Income entries are keyed by team id plus a uniqueId. Unregistering and
		/// HasRegisteredIncome take that same pair to refer to an entry.
		/// </summary>
		void RegisterIncome(int teamId, int uniqueId, IncomeDefinition income, IncomeSourceType incomeType);
		void UnregisterIncome(int teamId, int uniqueId);
		bool HasRegisteredIncome(int teamId, int incomeUniqueId);
		IncomeRegistryEntry[] GetAllIncomeEntries(int teamId);

		(bool isLimited, int maxLevel) CommanderLevelLimit(int teamId);
		int GetCommanderCountLimit(int teamId);
		int GetCommanderReviveLimit(int teamId);

		/// <summary>
		/// The three map-entity forms of IsBanned take an optional level defaulting to 0. Ban
		/// exists only for commanders, while Unban exists for commanders and building references.
		/// </summary>
		bool IsBanned(int teamId, AdventureMapEntities mapEntity, int level = 0);
		bool IsBanned(int teamId, LevelEditor.BuildingReference reference, int level = 0);
		bool IsBanned(int teamId, IMapEntityBlueprint blueprint, int level = 0);
		bool IsBanned(int teamId, CommanderReference commanderReference);
		bool IsBanned(int teamId, ResearchTypes researchTypes);
		bool IsBanned(int teamId, SkillTypes skill);
		void Unban(int teamId, CommanderReference commanderReference);
		void Ban(int teamId, CommanderReference commanderReference);
		void Unban(int teamId, LevelEditor.BuildingReference reference);

		bool IsInPartnership(int teamId, int otherTeamId);
		IEnumerable<IPartnershipState> GetAlivePartnerships();
		IEnumerable<IPartnershipState> GetAllPartnerships();
		IPartnershipState GetPartnershipByTeamId(int teamId);
		IPartnershipState GetPartnershipByPartnershipId(int partnershipId);
		/// <summary>
		/// Reports each team's answer separately through the two out flags rather than as one
		/// combined result.
		/// </summary>
		void GetNonAggressionPactStatus(int teamA, int teamB, out bool teamASaysYes, out bool teamBSaysYes);

		bool DoesTeamOwnAddon(int teamId, Addon addon);
		void ReplaceRoundData(AdventureRound round);
		ITeamState GetNeutralTeam();
		/// <summary>
		/// Declared as a property despite the Get prefix, so it is read without parentheses.
		/// </summary>
		int GetNeutralTeamId { get; }
		GameCriteriaVariable GetGameVariable(string identifier, int teamId);
	}
}
