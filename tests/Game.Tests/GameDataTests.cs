using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Lobby.Commands;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Jobs that run on the shipped game data alone.
    /// </summary>
    public class GameDataTests
    {
        /// <summary>Runs frames until done; some work finishes on worker threads.</summary>
        [Fact]
        public void TheLobbyAcceptsAShippedFactionAndRefusesOneTheDataLacks()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var serverLobby = contexts["Server"].Container.Resolve<IServerLobbyFacade>();
            var clientLobby = contexts["Client"].Container.Resolve<IClientLobbyFacade>();
            contexts["Server"].Container.Resolve<ILobbyState>().Teams.Add(new LobbyTeamState { Id = 0 });
            serverLobby.JoinTeam(0, client.ClientID, "One");
            client.SendRequest(new RequestLobbyStateSyncCommand.Request());
            Frames.Until(contexts, () => clientLobby.GetTeamState(0) != null);

            // Loth (2) is shipped; faction 3 is not.
            client.SendRequest(new SetFactionLobbyCommand.Request(0, 2));
            Frames.Until(contexts, () => clientLobby.GetTeamState(0).FactionIndex == 2);
            Assert.Equal(2, serverLobby.GetTeamState(0).FactionIndex);
            client.SendRequest(new SetFactionLobbyCommand.Request(0, 3));
            Host.Program.Frame(contexts);
            Assert.Equal(2, serverLobby.GetTeamState(0).FactionIndex);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void EachLobbySeatTheClientJoinsIsGivenAFactionTheDataHolds()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var serverLobby = contexts["Server"].Container.Resolve<IServerLobbyFacade>();
            var clientLobby = contexts["Client"].Container.Resolve<IClientLobbyFacade>();
            var lobby = contexts["Server"].Container.Resolve<ILobbyState>();
            lobby.CurrentMap = new MapFormat.AdventureMapMetadata();
            var seats = Enumerable.Range(0, 8).ToArray();
            lobby.Teams.AddRange(seats.Select(seat => new LobbyTeamState { Id = seat, FactionIndex = 0 }));
            client.SendRequest(new RequestLobbyStateSyncCommand.Request());
            Frames.Until(contexts, () => clientLobby.GetTeamState(7) != null);

            // The server draws the faction of each seat joined; the data holds Arleon (1) and Loth (2).
            foreach (var seat in seats)
            {
                clientLobby.Commands.JoinTeam(seat, client.ClientID);
            }
            Frames.Until(contexts, () => seats.All(seat => serverLobby.GetTeamState(seat).FactionIndex != 0));
            Assert.All(seats, seat => Assert.InRange(serverLobby.GetTeamState(seat).FactionIndex, 1, 2));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AShippedCommanderIsRecruitedAtTheHumanTeamsTownWithItsStatsAndStartingArmy()
        {
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var peers = new[] { "ServerAdventure", "ClientAdventure" }.Select(scene => contexts[scene].Container.Resolve<ICommonAdventureFacade>()).ToArray();
            var town = peers[0].MapEntities.All.Single(e => e.BlueprintId == (ushort)AdventureMapEntities.HumanTownCapital && peers[0].MapEntities.GetOwningTeamId(e.Id) == 0);

            // The client takes the setup's changes, the towns' commander cap, in the first frames.
            Frames.Until(contexts, () => peers[1].Teams.Get(0).Stats.CommanderPopulationCap.GetValue() == 2);
            // Ambertina costs 500 gold; the human team has 1000.
            contexts["Client"].Container.Resolve<IClientCommandProcessor>().SendRequest(new BuyCommanderCommand.Request(new CommanderReference("Ambertina"), 0, town.Id));
            Frames.Until(contexts, () => peers[1].Commanders.GetForTeam(0).Length == 2);

            foreach (var peer in peers)
            {
                var commander = peer.Commanders.GetForTeam(0).Single(c => c.Reference.Name == "Ambertina");
                Assert.Equal(1, commander.Stats.Offense.GetValue());
                Assert.Equal(1, commander.Stats.Defense.GetValue());
                var troop = Assert.Single(peer.Troops.GetForCommander(commander.Id));
                Assert.Equal(new TroopReference(2, 0, TroopUpgradeType.Vanilla), new TroopReference(troop.Reference.FactionIndex, troop.Reference.UnitIndex, troop.Reference.UpgradeType));
                Assert.Equal(10, troop.Stats.Size);
                Assert.Equal(500, peer.Teams.Get(0).Resources.Gold.Amount);
            }
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AShippedUnitsDetailsPanelShowsItsValues()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var adventure = contexts["ClientAdventure"].Container;
            // The neutral faction's unit, as a recruitment preview shows it.
            var details = adventure.Resolve<IClientTroopFacade>().GetDetails(0, 0, 5, TroopUpgradeType.Vanilla, 0);
            var drawer = (DetailsDrawer)contexts["Client"].Container.Resolve<IDetailsDrawer>();
            var entries = drawer.Build(details, adventure.Resolve<ILocalizationHandler>());

            Assert.Contains(entries, e => e.Text == "Damage" && e.SecondaryText == "[2-3]");
            Assert.Contains(entries, e => e.Text == "Melee offense" && e.SecondaryText == "3");
            Assert.NotNull(details.AbilityDefinition);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void WinningTheShippedCampaignsFirstLevelUnlocksTheSecond()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var handler = contexts["Project"].Container.Resolve<ICampaignStateHandler>();
            // A new profile: no campaign has been saved yet.
            var campaigns = Path.Combine(UnityEngine.Application.persistentDataPath, "Campaign");
            if (Directory.Exists(campaigns))
            {
                Directory.Delete(campaigns, true);
            }
            // Team 1, the client's, plays the campaign's first level.
            foreach (var scene in new[] { "ServerAdventure", "ClientAdventure" })
            {
                var container = contexts[scene].Container;
                var state = container.Resolve<IAdventureState>();
                state.Teams.Add(container.Resolve<IAdventureStateFactory>().CreateTeam(1, 1, 0, "One"));
                state.AddPartnership(new PartnershipState(1, new[] { 1 }));
                state.LevelState.StartInfo = new LevelStartInfo
                {
                    Mode = AdventureGameMode.Campaign,
                    Campaign = new CampaignStartInfo { CampaignIdentifier = "Arleon", CampaignLevelIdentifier = "Arleon1" },
                    MapProviderData = new MapProviderData { name = "Arleon1", path = "Small", type = MapProviderType.Internal, levelType = LevelType.Campaign }
                };
                container.Resolve<IMapProvider>().ReplaceMap(new MapFormat(8, 8), true);
            }
            client.SetProcessingMode(CommandProcessingMode.Immediate);
            contexts["Server"].Container.Resolve<IServerTeamManager>().ForceJoin(client.ClientID, 1);

            contexts["Server"].Container.Resolve<IServerCommandProcessor>()
                .ProcessServerRequest(new WinConditionCompletedCommand.Request(1, AdventureWinCondition.LastTeamStanding));
            CampaignState saved = null;
            Frames.Until(contexts, () =>
            {
                var load = handler.Get("Arleon");
                Frames.Until(contexts, () => load.IsCompleted);
                saved = load.Result;
                // The save is written on a worker thread; a read while it is written finds none.
                return saved != null && saved.Levels[0].IsCompleted;
            });

            Assert.False(saved.Levels[1].IsLocked);
            Assert.False(saved.Levels[1].IsCompleted);
            Host.Program.Stop(contexts);
        }
    }
}
