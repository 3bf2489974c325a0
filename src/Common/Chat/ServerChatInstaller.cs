using Zenject;

namespace SongsOfConquest.Common.Chat
{
    /// <summary>
    /// Binds the server's chat in the server's container (IServerChatSystem, and IChatSystem for
    /// the chat command's executor there), so the server can broadcast and keeps each team's
    /// history.
    /// </summary>
    public class ServerChatInstaller : Installer<ServerChatInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<ServerChatSystem>().AsSingle();
        }
    }
}
