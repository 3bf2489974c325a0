/*
 * Returns a team's chat container, creating the provider's list when it is null and adding a new
 * container when none matches the team id.
 */
namespace SongsOfConquest.Common.Chat
{
    public static class ChatProviderExtensions
    {
        public static TeamChatContainer GetChatContainer(this IChatProvider provider, int teamId)
        {
            if (provider.ChatContainers == null)
            {
                provider.ChatContainers = new System.Collections.Generic.List<TeamChatContainer>();
            }

            // A linear scan that returns the first container with a matching team id.
            for (int i = 0; i < provider.ChatContainers.Count; i++)
            {
                if (provider.ChatContainers[i].TeamId == teamId)
                {
                    return provider.ChatContainers[i];
                }
            }
            // The new container is stored, so later calls with the same id return it.
            var chatContainer = new TeamChatContainer(teamId);
            provider.ChatContainers.Add(chatContainer);
            return chatContainer;
        }
    }
}
