using Zenject;

namespace SongsOfConquest.Common.Chat
{
    /// <summary>
    /// Binds the local client's chat in the client's container (IClientChatSystem, and
    /// IChatSystem for the chat command's executor there): it sends chat requests and keeps the
    /// received messages per team with their unread flags.
    /// </summary>
    public class ClientChatInstaller : Installer<ClientChatInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<ClientChatSystem>().AsSingle();
        }
    }
}
