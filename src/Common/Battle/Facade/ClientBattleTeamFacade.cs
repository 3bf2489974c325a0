using System;
using Fennelia.Networking;

using SongsOfConquest.Client.Settings;
using UnityEngine;

namespace SongsOfConquest.Common.Battle.Facade
{
    /// <summary>
    /// Client-side facade - use only on the client. Assumes that the client logic layer is present.
    /// </summary>
    public class ClientBattleTeamFacade : CommonBattleTeamFacade, IClientBattleTeamFacade
    {
        private IPlayerManager  _playerManager;
        
        public ClientBattleTeamFacade(
            IBattleState                battleState, 
            ITeamManager                teamManager, 
            IPlayerManager              playerManager,
            IClientSettings      clientSettings)
        : base(battleState, teamManager, clientSettings)
        {
            // playerManager is required, so a null value fails at construction.
            _playerManager          = playerManager     ?? throw new ArgumentNullException(nameof(playerManager));
        }


        /// <summary>
        /// This is false when there is no current team.
        /// </summary>
        public bool IsCurrentLocal
        {
            get
            {
                if (Current == null)
                    return false;

                return GetIsLocal(Current.Id);
            }
        }

        /// <summary>
        /// The team id is validated before the local player is checked. With no local player, every
        /// team counts as non-local.
        /// </summary>
        public bool GetIsLocal(int id)
        {
            ValidateTeamID(id);

            if (_playerManager.LocalPlayer == null)
                return false;

            return GetContainsClient(id, _playerManager.LocalPlayer.ClientID);
        }

        public string GetName(int id)
        {
            ValidateTeamID(id);
            return _teamManager.Get(id).Name;
        }

        /// <summary>
        /// The current team wins when it is local. Otherwise the attacker is preferred over the
        /// defender. The result is -1 when neither team is local, so callers must handle that
        /// value.
        /// </summary>
        public int LocalTeamIdInControl
        {
            get
            {
                // if current team is local team, take it
                if (Current?.Id == _battleState.AttackingTeamId && GetIsLocal(_battleState.AttackingTeamId))
                    return _battleState.AttackingTeamId;
                if (Current?.Id == _battleState.DefendingTeamId && GetIsLocal(_battleState.DefendingTeamId))
                    return _battleState.DefendingTeamId;
                
                // if current is not local, then take any of the local teams
                if (GetIsLocal(_battleState.AttackingTeamId))
                    return _battleState.AttackingTeamId;
                if (GetIsLocal(_battleState.DefendingTeamId))
                    return _battleState.DefendingTeamId;

                // return invalid team if you don't control either
                return -1;
            }
        }
    }
}
