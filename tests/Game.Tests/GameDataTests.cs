/*
 * Starts the host on the shipped assets, alone or with the shipped save, and checks game data from
 * end to end. The checks cover the factions drawn for lobby seats, a commander bought and mirrored
 * on server and client, and the text the details drawer produces for troops, commanders, towns and
 * hostile tooltips. Each test resolves facades from the named scene contexts, then drives the
 * simulation with Host.Program.Frame or Frames.Until and asserts on what it sees. A request sent
 * by the client only takes effect once frames run, so each wait follows the send it depends on.
 * Drawn entries are read through ClientViewTests.Entries only after every Draw call has run.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Fennelia.Networking.Commands;
using SongsOfConquest;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Jobs that run on the shipped game data alone.
    /// </summary>
    public class GameDataTests
    {
        [Fact]
        public void EachLobbySeatTheClientJoinsIsGivenAFactionTheDataHolds()
        {
            // No save is given here, so the lobby is set up by hand below: a map's metadata and
            // eight teams, each with faction index 0, which the later wait reads as not yet drawn.
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var serverLobby = contexts["Server"].Container.Resolve<IServerLobbyFacade>();
            var clientLobby = contexts["Client"].Container.Resolve<IClientLobbyFacade>();
            var lobby = contexts["Server"].Container.Resolve<ILobbyState>();
            lobby.CurrentMap = new MapFormat.AdventureMapMetadata();
            // Seats 0 to 7, one team for each.
            var seats = Enumerable.Range(0, 8).ToArray();
            lobby.Teams.AddRange(seats.Select(seat => new LobbyTeamState { Id = seat, FactionIndex = 0 }));
            // The client asks for the lobby state, and the wait on team 7 makes sure all eight
            // teams have reached the client before it joins any of them.
            client.SendRequest(new RequestLobbyStateSyncCommand.Request());
            Frames.Until(contexts, () => clientLobby.GetTeamState(7) != null);

            // The server draws the faction of each seat joined; the data holds Arleon (1) and Loth (2).
            foreach (var seat in seats)
            {
                // Each join is a request; the server changes nothing until the frames below run.
                clientLobby.Commands.JoinTeam(seat, client.ClientID);
            }
            // Index 0 marks a seat that has not been drawn, so the wait ends once every seat holds
            // another faction, and InRange then limits each draw to 1 or 2.
            Frames.Until(contexts, () => seats.All(seat => serverLobby.GetTeamState(seat).FactionIndex != 0));
            Assert.All(seats, seat => Assert.InRange(serverLobby.GetTeamState(seat).FactionIndex, 1, 2));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AShippedCommanderIsRecruitedAtTheHumanTeamsTownWithItsStatsAndStartingArmy()
        {
            var assets = Host.Program.FindAssets();
            // Starting from the shipped save gives team 0 its capital town, Aleah and its starting
            // gold.
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            // peers[0] is the server's view and peers[1] the client's view; both are asserted
            // below, so the purchase must reach both sides.
            var peers = new[] { "ServerAdventure", "ClientAdventure" }.Select(scene => contexts[scene].Container.Resolve<ICommonAdventureFacade>()).ToArray();
            // Single fails unless the save holds exactly one human capital owned by team 0, the
            // human team.
            var town = peers[0].MapEntities.All.Single(e => e.BlueprintId == (ushort)AdventureMapEntities.HumanTownCapital && peers[0].MapEntities.GetOwningTeamId(e.Id) == 0);

            // The client takes the setup's changes, the towns' commander cap, in the first frames.
            Frames.Until(contexts, () => peers[1].Teams.Get(0).Stats.CommanderPopulationCap.GetValue() == 2);
            // Ambertina costs 500 gold; the human team has 1000.
            contexts["Client"].Container.Resolve<IClientCommandProcessor>().SendRequest(new BuyCommanderCommand.Request(new CommanderReference("Ambertina"), 0, town.Id));
            // Team 0 begins with Aleah alone, so two commanders on the client means the purchase
            // has been applied there.
            Frames.Until(contexts, () => peers[1].Commanders.GetForTeam(0).Length == 2);

            // The same values are required on server and client.
            foreach (var peer in peers)
            {
                var commander = peer.Commanders.GetForTeam(0).Single(c => c.Reference.Name == "Ambertina");
                Assert.Equal(1, commander.Stats.Offense.GetValue());
                Assert.Equal(1, commander.Stats.Defense.GetValue());
                var troop = Assert.Single(peer.Troops.GetForCommander(commander.Id));
                // Building a fresh TroopReference from the troop's fields compares only faction,
                // unit and upgrade: faction 2, unit 0, vanilla.
                Assert.Equal(new TroopReference(2, 0, TroopUpgradeType.Vanilla), new TroopReference(troop.Reference.FactionIndex, troop.Reference.UnitIndex, troop.Reference.UpgradeType));
                Assert.Equal(10, troop.Stats.Size);
                // 1000 gold less Ambertina's 500 leaves 500.
                Assert.Equal(500, peer.Teams.Get(0).Resources.Gold.Amount);
                // Spawned beside the town's gate (3, 3), clear of Aleah; the town's tiles are no destination.
                Assert.Equal(new Vector2Int(2, 2), commander.Position);
                // (4, 3) is one of the town's tiles, so CanMove must refuse it as a destination.
                Assert.False(peer.Commands.CanMove(commander.Id, new Vector2Int(4, 3)));
            }
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AShippedUnitsDetailsPanelShowsItsValues()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            // The troop facade and the localization handler come from the client adventure scene,
            // while the drawer comes from the client scene.
            var adventure = contexts["ClientAdventure"].Container;
            // The neutral faction's unit, as a recruitment preview shows it.
            var details = adventure.Resolve<IClientTroopFacade>().GetDetails(0, 0, 5, TroopUpgradeType.Vanilla, 0);
            var drawer = contexts["Client"].Container.Resolve<IDetailsDrawer>();
            details.Draw(drawer, adventure.Resolve<ILocalizationHandler>());
            // Entries reads back what Draw gave the drawer.
            var entries = ClientViewTests.Entries(drawer);

            // Damage is drawn as a bracketed range, here 2 to 3.
            Assert.Contains(entries, e => e.Text == "Damage" && e.SecondaryText == "[2-3]");
            Assert.Contains(entries, e => e.Text == "Melee offense" && e.SecondaryText == "3");
            // The unit's ability must also be found in the data.
            Assert.NotNull(details.AbilityDefinition);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheDetailsOfTheShippedGamesTroopsCommandersAndBuildingsShowNamesNotKeys()
        {
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var adventure = contexts["ClientAdventure"].Container;
            var client = adventure.Resolve<IClientAdventureFacade>();
            // Single checks that team 0 holds exactly one commander in the shipped save.
            var aleah = client.Commanders.GetForTeam(0).Single();
            var town = client.MapEntities.All.First(e => e.BlueprintId == (ushort)AdventureMapEntities.HumanTownCapital);
            // Four details: Aleah, her only troop, the capital town for team 0, and the town's
            // only child entity described from the HumanBarracks blueprint.
            var details = new IDetails[]
            {
                adventure.Resolve<IClientCommanderFacade>().GetDetails(aleah.Id),
                adventure.Resolve<IClientTroopFacade>().GetDetails(client.Troops.GetForCommander(aleah.Id).Single().Id),
                adventure.Resolve<IClientMapEntityFacade>().GetTownDetails(town, 0),
                client.MapEntities.GetDetailsFromBlueprint(client.MapEntities.GetChildEntities(town.Id).Single().Id, (ushort)AdventureMapEntities.HumanBarracks, 0)
            };
            var drawer = contexts["Client"].Container.Resolve<IDetailsDrawer>();
            // All four are drawn into one drawer, so a single read of its entries collects the
            // text of all four.
            foreach (var detail in details)
            {
                detail.Draw(drawer, adventure.Resolve<ILocalizationHandler>());
            }
            // Text and secondary text are flattened into one list. Null becomes empty and
            // rich-text tags such as <b> are stripped, so that plain names can be matched.
            var texts = ClientViewTests.Entries(drawer)
                .SelectMany(e => new[] { e.Text, e.SecondaryText }).Select(text => Regex.Replace(text ?? string.Empty, "<[^>]+>", string.Empty)).ToList();

            Assert.Contains("Aleah", texts);
            Assert.Contains("Swordsmen", texts);
            Assert.Contains("Capital", texts);
            Assert.Contains("Barracks", texts);
            // A key is a path of names, as Commanders/Tooltip/Level; the town's level reads 1/1.
            Assert.DoesNotContain(texts, text => Regex.IsMatch(text, @"[A-Za-z]/[A-Za-z]"));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AnEnemyCommandersAndAClaimedTownsTooltipsAsTheHumanPlayerSeesThemShowNoKey()
        {
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var adventure = contexts["ClientAdventure"].Container;
            var client = adventure.Resolve<IClientAdventureFacade>();
            // Aleah is team 0's only commander and Ambertina team 1's; Single fails if either team
            // holds more.
            var aleah = client.Commanders.GetForTeam(0).Single();
            var ambertina = client.Commanders.GetForTeam(1).Single();

            // Ambertina measured against Aleah, with what team 0 scouts of her.
            var (level, provider) = client.CalculateScoutingDetailLevel(ambertina.Position, client.Teams.Get(0));
            var drawer = contexts["Client"].Container.Resolve<IDetailsDrawer>();
            // The hostile details take the scouting level and provider computed above, along with
            // Aleah's id as the commander looking on.
            adventure.Resolve<IClientCommanderFacade>().GetHostileDetails(ambertina.Id, level, provider, aleah.Id).Draw(drawer, adventure.Resolve<ILocalizationHandler>());
            // Team 0's town once Ambertina has claimed it for team 1: the tooltip bids team 0 reclaim it.
            var town = client.MapEntities.All.Single(e => e.BlueprintId == (ushort)AdventureMapEntities.HumanTownCapital && client.MapEntities.GetOwningTeamId(e.Id) == 0);
            // The claim is applied by processing a server response directly instead of by moving
            // Ambertina, and the client only sees it once frames run.
            contexts["Server"].Container.Resolve<IServerCommandProcessor>().ProcessServerResponse(new ClaimMapEntityCommand.Response(1, ambertina.Id, 0, town.Id, ClaimMapEntityAction.Claim, MapEntityClaimState.Claimed));
            Frames.Until(contexts, () => client.MapEntities.GetOwningTeamId(town.Id) == 1);
            (level, provider) = client.CalculateScoutingDetailLevel(town.Position, client.Teams.Get(0));
            adventure.Resolve<IClientMapEntityFacade>().GetHostileTownDetails(town, level, provider, aleah.Id).Draw(drawer, adventure.Resolve<ILocalizationHandler>());
            // Both tooltips were drawn into the same drawer, so this list holds the entries of
            // both.
            var texts = ClientViewTests.Entries(drawer)
                .SelectMany(e => new[] { e.Text, e.SecondaryText }).Select(text => Regex.Replace(text ?? string.Empty, "<[^>]+>", string.Empty)).ToList();

            Assert.Contains("Ambertina", texts);
            Assert.Contains("Attack", texts);
            Assert.Contains("Claim", texts);
            // The town's upgrades read 1/1.
            Assert.DoesNotContain(texts, text => Regex.IsMatch(text, @"[A-Za-z]/[A-Za-z]"));
            Host.Program.Stop(contexts);
        }
    }
}
