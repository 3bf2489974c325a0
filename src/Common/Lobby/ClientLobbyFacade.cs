/*
 * Client-side lobby facade that narrows the shared CommonLobbyFacade to the client's team manager
 * and client command facade. It hides the base NetworkTeamManager and Commands with client-typed
 * members. It re-exposes Commands through the ICommonLobbyFacade interface, so callers reach the
 * same object through either type.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Client.Lobby;
using SongsOfConquest.Common.Lobby;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Lobby
{
    public class ClientLobbyFacade : CommonLobbyFacade, IClientLobbyFacade
    {
        public ClientLobbyFacade(ILobbyState state, IJsonSerializer jsonSerializer, IGame game, IClientCommandsLobbyFacade commandsFacade, IPlayerPrefs playerPrefs) : base(state, jsonSerializer, game, commandsFacade, playerPrefs)
        {
            Commands = commandsFacade;
        }

        public override Action OnTeamsChanged
        {
            // The getter returns null when there is no team manager, but the setter needs one to
            // exist.
            get => NetworkTeamManager?.OnChanged; 
            set => NetworkTeamManager.OnChanged = value;
        }

        public override int LocalClientId => NetworkPlayerManager.LocalPlayer.ClientID;
        public new IClientTeamManager NetworkTeamManager => _game.client.Teams;
        public new IClientCommandsLobbyFacade Commands { get; }

        public int LocalTeamIdInControl
        {
            get
            {
                // Returns -1 when the local client controls no team. When it controls several, the
                // first in the manager's order wins.
                var teams = NetworkTeamManager.GetAllForPlayer(LocalClientId);

                if (teams == null || teams.Length == 0)
                    return -1;

                return teams.First().TeamID;
            }
        }

        ICommonCommandsLobbyFacade ICommonLobbyFacade.Commands => Commands;
    }
}
