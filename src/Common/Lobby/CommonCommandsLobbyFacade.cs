/*
 * Turns each lobby action into a command request and hands it to a subclass, which decides how
 * requests are checked and carried out. Each action has a Can... method that builds the request
 * and returns the verdict of ValidateRequest without running anything. A matching method builds an
 * identical request and passes it to ProcessRequest. Responses come back through
 * HandleResponseDelegate, which lets the subclass react first and then notifies OnCommand
 * listeners. The local user is the only state kept, and its name is used only when joining a team.
 */
using System;
using SongsOfConquest.Common.Ai;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Fennelia.Networking;
using SongsOfConquest.Common.Lobby.Commands;

namespace SongsOfConquest.Common.Lobby
{
    public abstract class CommonCommandsLobbyFacade : ICommonCommandsLobbyFacade
    {
        /// <summary>
        /// Supplies the display name attached to join requests. It is read at the time of each
        /// call, so a later name change shows up in the next request.
        /// </summary>
        private ILocalUser _localUser;
        public Action<ICommandResponse> OnCommand { get; set; }

        public CommonCommandsLobbyFacade(ILocalUser localUser)
        {
            _localUser = localUser;
        }

        /// <summary>
        /// Called from HandleResponseDelegate before OnCommand listeners, so subclass state is
        /// already updated when listeners run.
        /// </summary>
        protected abstract void OnResponseExecuted(ICommandResponse r);

        /// <summary>
        /// Can... methods expect this to return a verdict without executing the command.
        /// </summary>
        protected abstract ValidationResult ValidateRequest(ICommandRequest request);

        protected abstract void ProcessRequest(ICommandRequest request);

        /// <summary>
        /// Builds the same request as JoinTeam, so the two agree as long as the lobby state and the
        /// user name do not change in between.
        /// </summary>
        public ValidationResult CanJoinTeam(int teamId, int clientId)
        {
            return ValidateRequest(new JoinTeamLobbyCommand.Request(teamId, clientId, _localUser.Name));
        }

        public void JoinTeam(int teamId, int clientId)
        {
            ProcessRequest(new JoinTeamLobbyCommand.Request(teamId, clientId, _localUser.Name));
        }

        public ValidationResult CanKickClientsInTeam(int teamId)
        {
            return ValidateRequest(new KickTeamLobbyCommand.Request(teamId));
        }

        public void KickClientsInTeam(int teamId)
        {
            ProcessRequest(new KickTeamLobbyCommand.Request(teamId));
        }

        public ValidationResult CanLeaveTeam(int teamId)
        {
            return ValidateRequest(new LeaveTeamLobbyCommand.Request(teamId));
        }

        public void LeaveTeam(int teamId)
        {
            ProcessRequest(new LeaveTeamLobbyCommand.Request(teamId));
        }

        public ValidationResult CanSetAiMode(int teamId, AiMode mode, AiDifficulty difficulty)
        {
            return ValidateRequest(new SetAiModeLobbyCommand.Request(teamId, mode, difficulty));
        }

        public void SetAiMode(int teamId, AiMode mode, AiDifficulty difficulty)
        {
            ProcessRequest(new SetAiModeLobbyCommand.Request(teamId, mode, difficulty));
        }

        public ValidationResult CanSetFaction(int teamId, int factionIndex)
        {
            return ValidateRequest(new SetFactionLobbyCommand.Request(teamId, factionIndex));
        }

        public void SetFaction(int teamId, int factionIndex)
        {
            ProcessRequest(new SetFactionLobbyCommand.Request(teamId, factionIndex));
        }

        public ValidationResult CanSetTeamName(int teamId, string name)
        {
            return ValidateRequest(new SetTeamNameLobbyCommand.Request(teamId, name));
        }

        public void SetTeamName(int teamId, string name)
        {
            ProcessRequest(new SetTeamNameLobbyCommand.Request(teamId, name));
        }

        public ValidationResult CanSetTeamColor(int teamId, int color)
        {
            return ValidateRequest(new SetTeamColorLobbyCommand.Request(teamId, color));
        }

        public void SetTeamColor(int teamId, int color)
        {
            ProcessRequest(new SetTeamColorLobbyCommand.Request(teamId, color));
        }

        public ValidationResult CanSetPartnershipIndex(int teamId, int partnershipIndex)
        {
            return ValidateRequest(new SetPartnershipIndexLobbyCommand.Request(teamId, partnershipIndex));
        }

        public void SetPartnershipIndex(int teamId, int partnershipIndex)
        {
            ProcessRequest(new SetPartnershipIndexLobbyCommand.Request(teamId, partnershipIndex));
        }

        public ValidationResult CanSetStartingWielder(int teamId, CommanderReference reference)
        {
            return ValidateRequest(new SetStartingWielderLobbyCommand.Request(teamId, reference));
        }

        public void SetStartingWielder(int teamId, CommanderReference reference)
        {
            ProcessRequest(new SetStartingWielderLobbyCommand.Request(teamId, reference));
        }

        public ValidationResult CanSetPlayerSettings(int teamId, LobbyPlayerSettings playerSettings)
        {
            return ValidateRequest(new SetPlayerSettingsLobbyCommand.Request(teamId, playerSettings));
        }

        public void SetPlayerSettings(int teamId, LobbyPlayerSettings playerSettings)
        {
            ProcessRequest(new SetPlayerSettingsLobbyCommand.Request(teamId, playerSettings));
        }


        public ValidationResult CanSetReady(int clientId, bool isReady)
        {
            return ValidateRequest(new SetClientReadyLobbyCommand.Request(clientId, isReady));
        }

        public void SetReady(int clientId, bool isReady)
        {
            ProcessRequest(new SetClientReadyLobbyCommand.Request(clientId, isReady));
        }

        /// <summary>
        /// Like SetNewMap and SetMapSettings, this has no Can... counterpart, so the request goes
        /// straight to processing without a preliminary check.
        /// </summary>
        public void PurgeUnassignedClients()
        {
            ProcessRequest(new PurgeUnassignedClientsLobbyCommand.Request());
        }

        public void SetNewMap(MapProviderData newMap, AdventureMapMetadata metadata, System.Collections.Generic.List<MiniMapPreviewStartingLocation> startingLocations, bool fillEmptyTeamsWithAI)
        {
            // Sends the map, its metadata, the starting locations and the AI fill flag in one
            // request, so they arrive as a single command rather than as separate updates.
            ProcessRequest(new SetMapLobbyCommand.Request(newMap, metadata, startingLocations, fillEmptyTeamsWithAI));
        }

        public void SetMapSettings(MapSettings settings)
        {
            // NewSettings is the only field set, through an object initializer rather than a
            // constructor argument.
            ProcessRequest(new SetMapSettingsLobbyCommand.Request()
            {
                NewSettings = settings
            });
        }

        protected void HandleResponseDelegate(ICommandResponse r)
        {
            // Runs the subclass hook first, so OnCommand listeners see the state it has already
            // updated.
            OnResponseExecuted(r);
            OnCommand.SafeInvoke(r);
        }
    }
}
