/*
 * Extends the chat system for the client with sending to all or to allies, toggle and opened
 * callbacks, and unread checks. GetMessagesForTeam fills a caller-supplied list instead of
 * returning one.
 */
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Chat
{
    public interface IClientChatSystem : IChatSystem
    {
        Action ToggleChat { get; set; }

        Action OnChatOpened { get; set; }

        void SendMessageToAll(string message, int senderTeamId);

        void SendMessageToAllies(string message, int senderTeamId);

        void GetMessagesForTeam(int localTeamInControl, List<ChatMessage> messages);

        bool HasTeamUnreadMessages(int teamId);
    }
}
