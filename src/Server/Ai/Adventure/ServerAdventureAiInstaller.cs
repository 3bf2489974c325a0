using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Server.Ai;
using Zenject;

namespace SongsOfConquest.Server.Ai.Adventure
{
    /// <summary>
    /// Installs the computer opponents of an adventure on the server: the shared AI installer for the
    /// adventure phase, and the server-only systems around it (the difficulty reactive system and the
    /// chat bot). The battle settings the shared installer takes are only read for battles, so the
    /// adventure passes none. The AI's processing settings and the clock the chat bot waits on are
    /// bound here unless a parent scene already has them.
    /// </summary>
    public class ServerAdventureAiInstaller : Installer<ServerAdventureAiInstaller>
    {
        public override void InstallBindings()
        {
            if (!Container.HasBinding<IAiSettings>())
            {
                Container.BindInterfacesAndSelfTo<AiSettings>().AsSingle();
            }

            if (!Container.HasBinding<ITime>())
            {
                Container.Bind<ITime>().To<UnityTime>().AsSingle();
            }

            // The marketplace is shared with the trade command; the AI trades through it too.
            if (!Container.HasBinding<IMarketplaceSystem>())
            {
                Container.BindInterfacesAndSelfTo<MarketplaceSystem>().AsSingle();
            }

            // The AI's trigger knowledge source listens to the component trigger controller, which
            // builds armies through the army factory.
            if (!Container.HasBinding<IArmyFactory>())
            {
                Container.BindInterfacesAndSelfTo<ArmyFactory>().AsSingle();
            }

            Container.BindInterfacesAndSelfTo<PredicamentValidator>().AsSingle();
            Container.BindInterfacesAndSelfTo<PreferenceSelector>().AsSingle();

            AiInstaller.Install(Container, BindingLocation.Server, ContextIdentifier.Adventure,
                (AiBattleActionsProvider.Settings)null, (AiLongTermBattleOptionProvider.Settings)null, (BattleAiDefines)null);

            Container.BindInterfacesAndSelfTo<AiDifficultyReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<AiChatBot>().AsSingle();
        }
    }
}
