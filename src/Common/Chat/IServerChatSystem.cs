/*
 * Extends the chat system for the server; when sending to everyone, senderTeamId defaults to -1.
 */
namespace SongsOfConquest.Common.Chat
{
    public interface IServerChatSystem : IChatSystem
    {
        void SendMessageToAll(string message, int senderTeamId = -1);

        void SendMessageToTeam(string message, int teamId);
    }
}
