using Zenject;

namespace SongsOfConquest.Common.Chat
{
    /// <summary>
    /// Binds the server's chat in the server's adventure container, where its adventure facade is,
    /// and IChatSystem in the server's container for the chat command's executor, so the server
    /// can broadcast and keeps each team's history.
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
