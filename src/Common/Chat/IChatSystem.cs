/*
 * Declares the shared chat contract: processing a message, and a callback that takes a team id and
 * a message.
 */
using System;

namespace SongsOfConquest.Common.Chat
{
    public interface IChatSystem
    {
        Action<int, ChatMessage> OnTeamReceivedMessage { get; set; }

        void ProcessMessage(ChatMessage message);
    }
}
