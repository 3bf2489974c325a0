using Zenject;

namespace SongsOfConquest.Common.Chat
{
    /// <summary>
    /// Binds the server's chat, also in the server's container for the chat command's executor.
    /// </summary>
    public class ServerChatInstaller : Installer<ServerChatInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<ServerChatSystem>().AsSingle();
            var chat = Container;
            Container.ParentContainer.Bind<IChatSystem>().FromMethod(_ => chat.Resolve<IChatSystem>()).AsSingle();
        }
    }
}
