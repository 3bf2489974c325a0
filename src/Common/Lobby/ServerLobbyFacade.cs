/*
 * Server-side lobby facade that narrows the shared facade to the server's team manager and command
 * facade. It adds team operations that call the server team manager directly instead of going
 * through commands.
 */
using System;
using Fennelia.Networking;
using SongsOfConquest.Server.Lobby;
using Zenject;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Lobby
{
    public class ServerLobbyFacade : CommonLobbyFacade, IServerLobbyFacade
    {
        [Inject]
        public ServerLobbyFacade(ILobbyState state, IJsonSerializer jsonSerializer, IGame game, IServerCommandsLobbyFacade commandsFacade, IPlayerPrefs playerPrefs) : base(state, jsonSerializer, game, commandsFacade, playerPrefs)
        {
            Commands = commandsFacade;
        }

        public override Action OnTeamsChanged
        {
            get => NetworkTeamManager?.OnChanged; 
            set => NetworkTeamManager.OnChanged = value;
        }

        public override int LocalClientId => NetworkPlayerManager.LocalPlayer.ClientID;

        public new IServerTeamManager NetworkTeamManager => _game.server.Teams;

        public new IServerCommandsLobbyFacade Commands { get; }

        public void JoinTeam(int teamId, int clientId, string name)
        {
            // Sets the team's name before joining, then marks the team as human-controlled, so a
            // team taken over from the AI stops being computer controlled.
            NetworkTeamManager.SetName(teamId, name);
            NetworkTeamManager.ForceJoin(clientId, teamId);
            NetworkTeamManager.SetComputerControlled(teamId, false);
        }

        public void LeaveTeam(int teamId, int clientID)
        {
            NetworkTeamManager.ForceLeave(clientID, teamId);
            // Clears the team after removing the client, unlike KickTeam, which only removes the
            // client.
            NetworkTeamManager.ClearTeam(teamId);
        }

        public void KickTeam(int teamId)
        {
            // If the team has no client, GetClientForTeam gives -1, and that value is passed to
            // ForceLeave.
            NetworkTeamManager.ForceLeave(GetClientForTeam(teamId), teamId);
        }
        
        public void SetMaxPlayers(int maxPlayers)
        {
            _game.properties.maxPlayers = maxPlayers;
        }
        
        ICommonCommandsLobbyFacade ICommonLobbyFacade.Commands => Commands;
    }
}
