using Zenject;

namespace SongsOfConquest.Common.Chat
{
    /// <summary>
    /// Binds the local client's chat in the client's adventure container, where its adventure
    /// facade is, and IChatSystem in the client's container for the chat command's executor: it
    /// sends chat requests and keeps the received messages per team with their unread flags.
    /// </summary>
    public class ClientChatInstaller : Installer<ClientChatInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<ClientChatSystem>().AsSingle();
            var chat = Container;
            Container.ParentContainer.Bind<IChatSystem>().FromMethod(_ => chat.Resolve<IChatSystem>()).AsSingle();
        }
    }
}
