using Fennelia.Networking;
using Fennelia.Pathfinding;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Server.Adventure;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Client.Gamestate
{
	public class ClientAdventureInstaller : Installer<ClientAdventureInstaller>
	{
		[Inject] private IGame _game;

		public override void InstallBindings()
		{
			AdventureLookupsInstaller.Install(Container);
			Container.BindInterfacesAndSelfTo<AdventureState>().AsSingle();
			ServerAdventureInstaller.InstallMap(Container, BindingLocation.Client);
			Container.Bind<ICommonComponentTriggerController>().To<CommonComponentTriggerController>().AsSingle();
			InstallFacades();
			ServerAdventureInstaller.InstallServices(Container);
			Container.BindInterfacesAndSelfTo<FogOfWarMemoryCache>().AsSingle();
			// A tutorial manager that is already bound is kept. The default manager is bound only
			// when none exists.
			if (!Container.HasBinding<ITutorialManager>())
			{
				Container.BindInterfacesAndSelfTo<TutorialManager>().AsSingle();
			}
			Container.BindInterfacesAndSelfTo<TeamStatisticsCollector>().AsSingle().WithArguments(BindingLocation.Client);
			Container.BindInterfacesAndSelfTo<AdventureAudioPreloader>().AsSingle();
			// Each adventure gets fresh default listener settings.
			Container.BindInterfacesAndSelfTo<AudioListenerPositioner>().AsSingle().WithArguments(new AudioListenerPositioner.Settings());
			ExportToClient();
		}

		private void InstallFacades()
		{
			Container.BindInterfacesAndSelfTo<ClientAdventureFacade>().AsSingle();
			// One ClientLevelFacade serves all three contracts, so they share the same state.
			Container.Bind(typeof(IClientLevelFacade), typeof(ICommonLevelFacade), typeof(ClientLevelFacade))
				.To<ClientLevelFacade>().AsSingle();
			Container.BindInterfacesAndSelfTo<ClientTeamFacade>().AsSingle();
			Container.BindInterfacesAndSelfTo<ClientCommanderFacade>().AsSingle();
			Container.BindInterfacesAndSelfTo<ClientTroopFacade>().AsSingle();
			// The lookup, the common facade and the client facade all resolve to this one
			// instance.
			Container.Bind(typeof(IClientMapEntityFacade), typeof(ICommonMapEntityFacade), typeof(IMapEntityLookup),
					typeof(ClientMapEntityFacade))
				.To<ClientMapEntityFacade>().AsSingle();
			Container.BindInterfacesAndSelfTo<ClientCommandsFacade>().AsSingle();
			Container.BindInterfacesAndSelfTo<CommonBacteriaFacade>().AsSingle();
			Container.BindInterfacesAndSelfTo<ClientArtifactFacade>().AsSingle();
			Container.BindInterfacesAndSelfTo<ClientResearchFacade>().AsSingle();
		}

		private void ExportToClient()
		{
			var adventure = Container;
			// A parent container is needed, because every export below binds into it.
			var client = Container.ParentContainer;
			AdventureLookupsInstaller.ExportOne<IClientAdventureFacade>(adventure, client);
			AdventureLookupsInstaller.ExportOne<ITutorialManager>(adventure, client);
			// Validators of server-made requests read the hosting server's adventure.
			client.Bind<IServerAdventureFacade>().FromMethod(_ => _game.server.Context.GetInstance<IServerAdventureFacade>()).AsSingle();
			ServerAdventureInstaller.Export(adventure, client, BindingLocation.Client);
		}
	}
}
