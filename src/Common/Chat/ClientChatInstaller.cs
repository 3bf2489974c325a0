using Zenject;

namespace SongsOfConquest.Common.Chat
{
    /// <summary>
    /// Binds the client's chat, also in the client's container for the chat command's executor.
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
