/*
 * Declares the lobby commands shared by both sides. Most team edits come as a pair: a Can method
 * returning a ValidationResult and a same-named method that applies the change, both taking the
 * same arguments. Edits are keyed by team id, except ready state, which is keyed by client id.
 * Separate calls set a new map with its metadata and starting locations, set map settings and
 * purge unassigned clients. OnCommand receives ICommandResponse values.
 */
using Zenject;
namespace SongsOfConquest.Common.Lobby
{
	using System;
	using System.Collections.Generic;
	using Fennelia.Networking;
	using Fennelia.Utilities;
	using SongsOfConquest.Common.Ai;
	using SongsOfConquest.Common.Map;
	using static SongsOfConquest.Common.Map.MapFormat;
	using SongsOfConquest.Server.Adventure.Map.Provider;

	public interface ICommonCommandsLobbyFacade
	{
		/// <summary>
		/// A settable delegate property rather than an event, so plain assignment replaces every
		/// handler already attached; += combines them.
		/// </summary>
		Action<ICommandResponse> OnCommand { get; set; }

		ValidationResult CanJoinTeam(int teamId, int clientId);
		void JoinTeam(int teamId, int clientId);

		ValidationResult CanKickClientsInTeam(int teamId);
		void KickClientsInTeam(int teamId);

		ValidationResult CanLeaveTeam(int teamId);
		void LeaveTeam(int teamId);

		ValidationResult CanSetAiMode(int teamId, AiMode mode, AiDifficulty difficulty);
		void SetAiMode(int teamId, AiMode mode, AiDifficulty difficulty);

		ValidationResult CanSetFaction(int teamId, int factionIndex);
		void SetFaction(int teamId, int factionIndex);

		ValidationResult CanSetTeamName(int teamId, string name);
		void SetTeamName(int teamId, string name);

		ValidationResult CanSetTeamColor(int teamId, int color);
		void SetTeamColor(int teamId, int color);

		ValidationResult CanSetPartnershipIndex(int teamId, int partnershipIndex);
		void SetPartnershipIndex(int teamId, int partnershipIndex);

		ValidationResult CanSetStartingWielder(int teamId, CommanderReference reference);
		void SetStartingWielder(int teamId, CommanderReference reference);

		ValidationResult CanSetPlayerSettings(int teamId, LobbyPlayerSettings playerSettings);
		void SetPlayerSettings(int teamId, LobbyPlayerSettings playerSettings);

		/// <summary>
		/// Ready state is checked and set per client id, unlike the other pairs here, which are
		/// keyed by team id.
		/// </summary>
		ValidationResult CanSetReady(int clientId, bool isReady);
		void SetReady(int clientId, bool isReady);

		void PurgeUnassignedClients();

		/// <summary>
		/// fillEmptyTeamsWithAI is passed with the new map, so filling empty slots is decided as
		/// part of the same call.
		/// </summary>
		void SetNewMap(MapProviderData newMap, AdventureMapMetadata metadata, List<MiniMapPreviewStartingLocation> startingLocations, bool fillEmptyTeamsWithAI);

		void SetMapSettings(MapSettings settings);
	}
}
