/*
 * Plain data holders for a lobby consent request: the ask payload plus response entries per
 * client, each recording whether that client responded and its response payload.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Lobby;

namespace SongsOfConquest.Server.Lobby
{
    public class LobbyConsentRegistryEntry
    {
        public AskConsentLobbyPayload AskPayload;
        public List<LobbyConsentRegistryResponseEntry> ResponseEntries = new List<LobbyConsentRegistryResponseEntry>();
    }

    public class LobbyConsentRegistryResponseEntry
    {
        public int ClientId;
        public bool DidRespond;
        public RespondToConsentLobbyPayload ResponsePayload;
    }
}
