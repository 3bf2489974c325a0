/*
 * Exposes a settable list of per-team chat containers, loaded through deserialization.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Chat
{
    public interface IChatProvider : IDeserializable
    {
        List<TeamChatContainer> ChatContainers { get; set; }
    }
}
