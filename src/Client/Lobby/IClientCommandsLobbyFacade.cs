/*
 * Extends the common lobby command facade with client-side callbacks for team name, team updates,
 * kicks, map and map-settings changes and handshake state, and lists reasons a client is kicked.
 */
using SongsOfConquest.Common.Lobby;
using System;

namespace SongsOfConquest.Client.Lobby
{
    public interface IClientCommandsLobbyFacade : ICommonCommandsLobbyFacade
    {
        /// <summary>
        /// Each callback is a settable delegate property, so a consumer assigns or combines
        /// handlers directly.
        /// </summary>
        Action OnTeamNameChanged { get; set; }
        Action<OnTeamUpdatedPayload> OnTeamUpdated { get; set; }
        Action<OnClientKickedPayload> OnClientKicked { get; set; }
        Action<OnMapChangedPayload> OnMapChanged { get; set; }
        Action<MapSettings> OnMapSettingsChanged { get; set; }
        Action OnHandshakeStateChanged { get; set; }
    }
    /// <summary>
    /// Reasons a client can be removed from a lobby.
    /// </summary>
    public enum KickReason
    {
        KickedByHost,
        GameStartedWithoutYou,
    }
}
