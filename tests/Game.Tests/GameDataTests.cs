using System.IO;
using System.Linq;
using Fennelia.Networking.Commands;
using SongsOfConquest;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Gamestate;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Jobs that run on the shipped game data alone.
    /// </summary>
    public class GameDataTests
    {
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
    }
}
