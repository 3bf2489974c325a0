/*
 * The server side of the battle team facade. Create builds a TeamState from a world team, copying
 * resources, bacterias with fresh ids, AI settings and alive status, and adds it to the battle's
 * team list. The client methods look up the attacking and defending teams through the team manager
 * to find which network clients control them. In a quick battle they return no clients.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Server.Battle.Facade
{
    public class ServerBattleTeamFacade : CommonBattleTeamFacade, IServerBattleTeamFacade
    {
        public ServerBattleTeamFacade(IBattleState battleState, ITeamManager teamManager, IClientSettings clientSettings) : base(battleState, teamManager, clientSettings)
        {
        }

        public TeamState Create(ITeamState team)
        {
            var state = new TeamState(team.Id, team.Colors, team.Color, team.FactionIndex, team.StoredName);
            // Every ResourceType value is checked. A type for which the team has no resource entry
            // is skipped, not added at zero.
            foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
            {
                var resource = team.Resources.GetResource(type);
                if (resource != null)
                {
                    TeamResourcesStateExtensions.AddResource(state.Resources, type, resource.Amount);
                }
            }
            state.Bacterias = new List<BacteriaReference>();
            for (int i = 0; i < team.Bacterias.Count; ++i)
            {
                // Ids come from the battle state's generator, whereas the commander facade takes
                // an id provider as a parameter.
                state.Bacterias.Add(team.Bacterias[i].Copy(_battleState.GenerateUniqueId()));
            }
            state.AiMode = team.AiMode;
            state.AiDifficulty = team.AiDifficulty;
            state.IsAlive = team.IsAlive;

            // Create also registers the team on the battle state, so calling it twice for one team
            // adds two entries.
            _battleState.BattleTeams.Add(state);

            return state;
        }

        public int[] GetAllFightingClients()
        {
            if (_battleState.IsQuickBattle)
                return Array.Empty<int>();

            var clients = new List<int>();
            // A team missing from the manager, or one without a client, adds nothing, so the array
            // can hold zero, one or two ids.
            if (AttackingTeam != null)
            {
                var team = _teamManager.Get(AttackingTeam.Id);
                if (team != null && team.HasClient)
                {
                    clients.Add(team.Client);
                }
            }
            if (DefendingTeam != null)
            {
                var team = _teamManager.Get(DefendingTeam.Id);
                // The Contains check lists a client that controls both sides only once; the
                // attacker, if present, always comes first.
                if (team != null && team.HasClient && !clients.Contains(team.Client))
                {
                    clients.Add(team.Client);
                }
            }
            return clients.ToArray();
        }

        /// <summary>
        /// Returns false with clientId -1 in a quick battle, when there is no attacking team, or
        /// when that team is unknown to the manager or has no client.
        /// </summary>
        public bool TryGetAttackingClient(out int clientId)
        {
            clientId = -1;
            if (_battleState.IsQuickBattle || this.AttackingTeam == null)
                return false;

            var team = _teamManager.Get(this.AttackingTeam.Id);
            if (team == null || !team.HasClient)
                return false;

            clientId = team.Client;
            return true;
        }

        /// <summary>
        /// Follows the same rules as TryGetAttackingClient, applied to the defending team.
        /// </summary>
        public bool TryGetDefendingClient(out int clientId)
        {
            clientId = -1;
            if (_battleState.IsQuickBattle || this.DefendingTeam == null)
                return false;

            var team = _teamManager.Get(this.DefendingTeam.Id);
            if (team == null || !team.HasClient)
                return false;

            clientId = team.Client;
            return true;
        }
    }
}
