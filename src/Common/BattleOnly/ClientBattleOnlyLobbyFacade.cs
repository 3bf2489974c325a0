/*
 * Client-side lobby facade for battle-only games. It reuses the shared lobby state and queries
 * from the common base, reads team data from the client team manager, and exposes the client
 * command facade so that lobby requests go out through it.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.BattleOnly
{
    public class ClientBattleOnlyLobbyFacade : CommonBattleOnlyLobbyFacade, IClientBattleOnlyLobbyFacade
    {
        public ClientBattleOnlyLobbyFacade(IBattleOnlyLobbyState state, IJsonSerializer jsonSerializer, IGame game, 
            IClientCommandsBattleOnlyLobbyFacade commandsFacade) :
            base(state, jsonSerializer, game, commandsFacade)
        {
            Commands = commandsFacade;
        }

        #region IClientBattleOnlyLobbyFacade

        public override int LocalClientId => NetworkPlayerManager.LocalPlayer.ClientID;
        public new IClientTeamManager NetworkTeamManager => _game.client.Teams;
        public new IClientCommandsBattleOnlyLobbyFacade Commands { get; }

        public int LocalTeamIdInControl
        {
            get
            {
                ITeam[] localControlledTeams = NetworkTeamManager.GetAllForPlayer(LocalClientId);
                // Both a null array and an empty array fail the null-conditional comparison and
                // give -1. Otherwise the first team the local client controls is returned, so a
                // client holding several teams reports only one.
                return localControlledTeams?.Length > 0 ? localControlledTeams.First().TeamID : -1;
            }
        }
        
        ICommonCommandsBattleOnlyLobbyFacade ICommonBattleOnlyLobbyFacade.Commands => Commands;

        #endregion
    }
}
