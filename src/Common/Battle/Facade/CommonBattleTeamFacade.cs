/*
 * Answers team questions for one battle, limited to its attacking and defending teams. Team
 * objects come from the battle state's BattleTeams, while client ownership comes from the team
 * manager. The current team is found through the current troop. Every lookup that takes a team id
 * first calls ValidateTeamID, so ids outside the battle throw instead of returning null.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Battle.Facade
{
    public class CommonBattleTeamFacade : ICommonBattleTeamFacade
    {
        protected readonly IBattleState _battleState;
        protected readonly ITeamManager _teamManager;
        protected readonly IClientSettings _clientSettings;

        public CommonBattleTeamFacade(
            IBattleState battleState,
            ITeamManager teamManager,
            IClientSettings clientSettings)
        {
            this._battleState = battleState ?? throw new ArgumentNullException(nameof(battleState));
            this._teamManager = teamManager ?? throw new ArgumentNullException(nameof(teamManager));
            this._clientSettings = clientSettings ?? throw new ArgumentNullException(nameof(clientSettings));
        }

        /// <summary>
        /// CurrentTroopId of -1 means no troop is set, which logs a warning and returns null. A set
        /// Id with no matching troop also returns null.
        /// </summary>
        public ITeamState Current
        {
            get
            {
                ITeamState currentTeam = null;

                if (_battleState.CurrentTroopId != -1)
                {
                    var battleTroop =
                        _battleState.BattleTroops.SingleOrDefault(x => x.Id == _battleState.CurrentTroopId);

                    if (battleTroop != null)
                    {
                        currentTeam = Get(battleTroop.TeamId);
                    }
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"Current troop (therefore the current team) has not been set! BattleState hash({_battleState.GetHashCode()})");
                }

                return currentTeam;
            }
        }
        public ITeamState AttackingTeam => Get(_battleState.AttackingTeamId);
        public ITeamState DefendingTeam => Get(_battleState.DefendingTeamId);
        public PostBattleAction[] AttackerPostBattleActions => _battleState.AttackerPostBattleActions.ToArray();

        /// <summary>
        /// Always lists the attacker first and the defender second; either may be null if that team
        /// was never added.
        /// </summary>
        public ITeamState[] All => new ITeamState[] { AttackingTeam, DefendingTeam };
        public int Count => 2;

        /// <summary>
        /// No check against duplicates or against teams outside the battle; only lookups are
        /// validated.
        /// </summary>
        public void Add(ITeamState team)
        {
            _battleState.BattleTeams.Add(team);
        }

        public void Clear()
        {
            _battleState.BattleTeams.Clear();
        }

        public ITeamState Get(int teamID)
        {
            ValidateTeamID(teamID);
            // Returns null when a valid id has not been added to BattleTeams.
            return _battleState.BattleTeams.FirstOrDefault(x => x.Id == teamID);
        }

        public bool GetContainsClient(int teamID, int clientID)
        {
            ValidateTeamID(teamID);

            // With the DisableBattleAI debug setting on, every client counts as controlling every
            // battle team.
            if (_clientSettings.Debug.DisableBattleAI)
            {
                return true;
            }

            // Reached only if -1 passed validation, that is, if -1 is the attacking or defending
            // id.
            if (teamID == -1)
            {
                return false;
            }

            var team = _teamManager.Get(teamID);
            return team != null && team.ControlledByClient(clientID);
        }

        public int GetClientForTeam(int teamId)
        {
            ValidateTeamID(teamId);
            if (teamId == -1)
            {
                return -1;
            }
            // Returns -1 both when the manager has no such team and when the team has no client.
            return _teamManager.Get(teamId)?.Client ?? -1;
        }

        public bool HasClient(int teamId)
        {
            // Any team with no client, or with the -1 team id, gives false.
            return GetClientForTeam(teamId) >= 0;
        }

        /// <summary>
        /// Throws InvalidOperationException for any id other than the current AttackingTeamId or
        /// DefendingTeamId.
        /// </summary>
        protected void ValidateTeamID(int teamID)
        {
            if (teamID != _battleState.AttackingTeamId
                && teamID != _battleState.DefendingTeamId)
            {
                throw new InvalidOperationException("You're trying to use the battle facade to lookup teams that are not engaged in the battle. This is not allowed. Please use the AdventureFacade instead");
            }
        }
    }
}
