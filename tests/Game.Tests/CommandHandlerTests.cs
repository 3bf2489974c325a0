/*
 * Drives the game through its command system with a server and a client running in one process.
 * Each test starts both from the host, sends requests through the client or hands them straight to
 * the server processor, runs frames, and then checks that the server and client adventure facades
 * agree. StartGame loads the shipped save and switches the client to immediate processing. Peers
 * returns the server facade first and the client facade second, and Send pairs a client request
 * with one frame. Each test ends by calling Host.Program.Stop on the contexts it started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.FightOrFlight;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Levels;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Objectives;
using SongsOfConquest.Common.Objectives.Story;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Skills;
using UnityEngine;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>
    /// The tests share no fields: each one builds and stops its own contexts.
    /// </summary>
    public class CommandHandlerTests
    {
        // Each handler's injections resolve in the container of the processor that makes it.
        [Fact]
        public void EveryCommandHandlerCanBeCreatedInItsProcessorsContainer()
        {
            // Starts with no save path, unlike StartGame, because only the Server and Client
            // containers are needed to build handlers.
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            // Pairs each side's name with its container, so a failure message can say which side
            // could not create the type.
            var sides = new[] { ("Server", contexts["Server"].Container), ("Client", contexts["Client"].Container) };
            // Candidates are the concrete, closed classes in the assembly that declares
            // ICommandRequest; open generic types are left out because Instantiate cannot build
            // them without type arguments.
            var handlers = typeof(ICommandRequest).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters);
            // A type that implements none of the three interfaces sets neither flag and is tried
            // on no side.
            foreach (var type in handlers)
            {
                // Both processors validate requests and execute responses; only the server builds.
                var isHandler = typeof(ICommandRequestValidator).IsAssignableFrom(type) || typeof(ICommandResponseExecutor).IsAssignableFrom(type);
                var isBuilder = typeof(ICommandResponseBuilder).IsAssignableFrom(type);
                // && binds tighter than ||, so a validator or executor is tried on both sides and
                // a type that is only a builder is tried on Server alone; a type that is both is
                // tried on both.
                foreach (var (side, container) in sides.Where(s => isHandler || isBuilder && s.Item1 == "Server"))
                {
                    try
                    {
                        // Instantiate fills the constructor and injected members from this
                        // container, so a missing binding shows up here as an exception.
                        container.Instantiate(type);
                    }
                    catch (Exception e)
                    {
                        // Assert.Fail throws out of the catch, so the first type and side that
                        // cannot be created end the test, and the message names both.
                        Assert.Fail($"{type.FullName} cannot be created on the {side}: {e.Message}");
                    }
                }
            }
            Host.Program.Stop(contexts);
        }

        /// <summary>
        /// The start's game; the client executes responses as they arrive.
        /// </summary>
        private static Dictionary<string, SceneContext> StartGame()
        {
            // FindAssets gives the asset root, and the shipped save is looked up beneath it.
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            // In immediate mode the client applies each response in the frame it arrives, which
            // lets the tests below assert after a single frame.
            contexts["Client"].Container.Resolve<IClientCommandProcessor>().SetProcessingMode(CommandProcessingMode.Immediate);
            return contexts;
        }

        /// <summary>
        /// Index 0 is the server's facade and index 1 the client's; tests that only read state take
        /// the server's view with [0].
        /// </summary>
        private static ICommonAdventureFacade[] Peers(Dictionary<string, SceneContext> contexts)
        {
            return new[] { "ServerAdventure", "ClientAdventure" }.Select(scene => contexts[scene].Container.Resolve<ICommonAdventureFacade>()).ToArray();
        }

        private static void Send(Dictionary<string, SceneContext> contexts, ICommandRequest request)
        {
            // The request goes through the client processor, as a player's would, rather than
            // straight to the server; the single Frame is expected to carry the request over and
            // its response back before the caller asserts.
            contexts["Client"].Container.Resolve<IClientCommandProcessor>().SendRequest(request);
            Host.Program.Frame(contexts);
        }

        [Fact]
        public void AMoveOfTheHumanCommanderChangesBothPeers()
        {
            var contexts = StartGame();
            // Read from the server peer. Single fails the test if team 0, the human team, has no
            // commander or several.
            var aleah = Peers(contexts)[0].Commanders.GetForTeam(0).Single();
            // Taken before the move, so the check below can see that the move spent some of it.
            var moves = aleah.MovesLeft;

            Send(contexts, new MoveCommanderCommand.Request(aleah.Id, new Vector2Int(5, 2)));

            // The server changed its own state and the client applied the response, so both peers
            // must show the same position.
            foreach (var peer in Peers(contexts))
            {
                var commander = peer.Commanders.Get(aleah.Id);
                Assert.Equal(new Vector2Int(5, 2), commander.Position);
                Assert.True(commander.MovesLeft < moves);
            }
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AResearchBoughtAtTheHumanTeamsLibraryChangesBothPeers()
        {
            var contexts = StartGame();
            // Single requires the save to hold exactly one human library; its id is passed as the
            // building where the research is bought.
            var library = Peers(contexts)[0].MapEntities.All.Single(e => e.BlueprintId == (ushort)AdventureMapEntities.HumanLibrary);
            // Drills, research 1 of the shipped data, costs 100 gold.
            var drills = (ResearchTypes)1;

            // HasResearch below receives the same drills, 0 and library id, so it looks for
            // exactly the research this request bought.
            Send(contexts, new BuyResearchCommand.Request(drills, 0, library.Id));

            foreach (var peer in Peers(contexts))
            {
                Assert.True(peer.Research.HasResearch(drills, 0, library.Id, true));
                // 1000 gold at the start minus the 100 the research costs leaves 900.
                Assert.Equal(900, peer.Teams.Get(0).Resources.Gold.Amount);
            }
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void OnlyAClientOfTheOwningTeamSellsItsBuilding()
        {
            var contexts = StartGame();
            // Requests are validated on the server directly and never executed, so the game state
            // is the same for both checks.
            var server = contexts["Server"].Container.Resolve<IServerCommandProcessor>();
            var clientId = contexts["Client"].Container.Resolve<IClientCommandProcessor>().ClientID;
            var library = Peers(contexts)[0].MapEntities.All.Single(e => e.BlueprintId == (ushort)AdventureMapEntities.HumanLibrary);
            var sell = new SellBuildingCommand.Request(library.Id);
            // As a member of team 0, which owns the library, the client may sell it.
            Assert.True(server.ValidateRequest(sell, clientId).success);

            // The client plays team 1 now, while team 0 still holds the turn.
            var teams = contexts["Server"].Container.Resolve<IServerTeamManager>();
            teams.ForceLeave(clientId, 0);
            teams.ForceJoin(clientId, 1);
            // The request is the same object as before; only the client's team has changed, and
            // now it is refused.
            Assert.False(server.ValidateRequest(sell, clientId).success);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AMarketplaceTradeChangesBothPeersAndOneBeyondTheTreasuryIsRefusedOnBoth()
        {
            var contexts = StartGame();
            var clientProcessor = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            // Local builder for a gold-to-wood trade at a Standalone marketplace for team 0; only
            // the amount of wood varies.
            MarketplaceCommand.Request Buy(int wood) => new MarketplaceCommand.Request { Type = MarketplaceType.Standalone, TeamId = 0, From = ResourceType.Gold, To = ResourceType.Wood, Amount = wood };

            // Three wood cost 1050 gold at one marketplace; the human team has 1000.
            Assert.False(clientProcessor.ValidateRequest(Buy(3)).success);
            // The server refuses the same trade for this client as well, so a request that skipped
            // the client's check would still fail.
            Assert.False(contexts["Server"].Container.Resolve<IServerCommandProcessor>().ValidateRequest(Buy(3), clientProcessor.ClientID).success);
            // At 1050 / 3 = 350 gold each, two wood cost 700, leaving 300 gold and 2 wood.
            Send(contexts, Buy(2));
            // The human team's own marketplace buys one back at its rate, 50 gold.
            Peers(contexts)[1].Commands.MarketplaceConvert(MarketplaceType.PlayerOwned, 0, ResourceType.Wood, ResourceType.Gold, 1);
            // The sale was issued through the client facade's commands instead of Send, so it
            // needs its own frame to reach the server and come back. The totals are 1000 − 700 +
            // 50 = 350 gold and 2 − 1 = 1 wood.
            Host.Program.Frame(contexts);

            foreach (var peer in Peers(contexts))
            {
                var resources = peer.Teams.Get(0).Resources;
                Assert.Equal(350, resources.Gold.Amount);
                Assert.Equal(1, resources.Wood.Amount);
            }
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ALevelledUpHumanCommanderGetsTheSkillItsPlayerChoosesFromTheOffer()
        {
            var contexts = StartGame();
            var client = contexts["ClientAdventure"].Container.Resolve<IClientAdventureFacade>();
            var aleah = client.Commanders.GetForTeam(0).Single();
            // The experience of a won battle brings her to level 2.
            contexts["Server"].Container.Resolve<IServerCommandProcessor>().ProcessServerRequest(new AddCommanderXPCommand.Request(aleah.Id, 1000));
            // Filled by the client's skill-selection event. It stays null if no offer arrives, and
            // then offer[0] below throws.
            List<SkillReference> offer = null;
            client.Commands.OnCommanderSkillSelection += (_, skills) => offer = skills;

            // The level-up screen shows the offer; while the player looks at it, nobody else chooses.
            client.Commands.InitiateSkillSelectionForCommander(aleah.Id);
            // Thirty frames give any other chooser time to act; the assertion after them checks
            // that none did.
            for (var frame = 0; frame < 30; frame++)
            {
                Host.Program.Frame(contexts);
            }
            // Read on the server: the skill list is still empty while the offer waits for the
            // player.
            Assert.Empty(Peers(contexts)[0].Commanders.Get(aleah.Id).Skills);
            // The first offered skill is chosen through the client's commands, as the level-up
            // screen would choose it.
            client.Commands.ChooseCommanderSkill(aleah.Id, offer[0]);
            Host.Program.Frame(contexts);

            foreach (var peer in Peers(contexts))
            {
                Assert.Equal(new[] { offer[0] }, peer.Commanders.Get(aleah.Id).Skills);
                // UnspentSkillPoints back at 0 shows that the choice used the point the level-up
                // gave.
                Assert.Equal(0, peer.Commanders.Get(aleah.Id).UnspentSkillPoints);
            }
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ASurrenderReachesTheClientInTheOrderTheServerMadeIt()
        {
            var contexts = StartGame();
            var client = contexts["ClientAdventure"].Container.Resolve<IClientAdventureFacade>();
            // lost records each losing team's id in arrival order, and aliveAtGameOver records
            // whether team 0 was alive on the client when game over fired.
            var lost = new List<int>();
            var aliveAtGameOver = new List<bool>();
            client.Commands.OnTeamLost += payload => lost.Add(payload.TeamId);
            client.Commands.OnGameOver += () => aliveAtGameOver.Add(client.Teams.Get(0).IsAlive);

            // Team 0, the human team, surrenders through the client.
            Send(contexts, new SurrenderAdventureGameCommand.Request(0));

            // The team is killed before its loss, the last human team's, ends the game.
            Assert.Equal(new[] { 0 }, lost);
            // A single false means the game ended once, after the team was already dead on the
            // client, so the kill was applied before the game over.
            Assert.Equal(new[] { false }, aliveAtGameOver);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AnOfferToJoinCannotBeAcceptedFromACommanderThatWouldFight()
        {
            var contexts = StartGame();
            // Peer [0] is the server's facade; team 0's commander makes the offer and team 1's
            // would accept it.
            var server = Peers(contexts)[0];
            // The computer's commander is of a faction: it always fights, it never offers to join.
            var accept = new AcceptOfferToJoinCommand.Request(server.Commanders.GetForTeam(0).Single().Id, server.Commanders.GetForTeam(1).Single().Id);

            // Validated as coming from the client and never executed, so no state changes.
            Assert.False(contexts["Server"].Container.Resolve<IServerCommandProcessor>().ValidateRequest(accept, contexts["Client"].Container.Resolve<IClientCommandProcessor>().ClientID).success);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void OnlyTheServerCanFoldOneCommanderIntoAnother()
        {
            var contexts = StartGame();
            var server = Peers(contexts)[0];
            // Folds team 0's commander into team 1's; the outcome depends only on who sends the
            // request.
            var join = new CompleteHostileJoinCommand.Request(server.Commanders.GetForTeam(0).Single().Id, server.Commanders.GetForTeam(1).Single().Id);
            var processor = contexts["Server"].Container.Resolve<IServerCommandProcessor>();

            // Sent with the client's id, the request is refused.
            Assert.False(processor.ValidateRequest(join, contexts["Client"].Container.Resolve<IClientCommandProcessor>().ClientID).success);
            // The overload without a client id, used for the server's own request, accepts it; the
            // request is only validated, so the commanders stay as they were.
            Assert.True(processor.ValidateRequest(join).success);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AnArtifactPickedUpByTheHumanCommanderChangesBothPeers()
        {
            var contexts = StartGame();
            var aleah = Peers(contexts)[0].Commanders.GetForTeam(0).Single();
            // The move to (5, 2) has to be applied before the pickup is interacted with from
            // there, and Send runs the frame that applies it.
            Send(contexts, new MoveCommanderCommand.Request(aleah.Id, new Vector2Int(5, 2)));

            // The pickup beside the commander, as the player's controller interacts with it.
            contexts["ClientAdventure"].Container.Resolve<IClientAdventureFacade>().MapEntities
                .GetAt<IClientMapEntity>(0, new Vector2Int(6, 1)).Interact(aleah.Id, new Vector2Int(6, 1), out _);
            // Interact issues the request from the client; this frame carries it to the server and
            // brings the result back.
            Host.Program.Frame(contexts);

            foreach (var peer in Peers(contexts))
            {
                // Assert.Single also fails if the pickup produced no artifact or several.
                var artifact = Assert.Single(peer.Artifacts.All);
                Assert.Equal(ArtifactTypes.AmuletOfMagicShield, artifact.Type);
                Assert.Equal(aleah.Id, artifact.OwnerId);
                // The pickup entity must be gone from both maps, so it cannot be picked up a
                // second time.
                Assert.DoesNotContain(peer.MapEntities.AllStates, e => e.BlueprintId == MapEntityPrefab.ArtifactPickupPrefab);
            }
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheAmuletAleahWearsRaisesHerTroopsMovementOnBothPeersUntilSheTakesItOff()
        {
            var contexts = StartGame();
            var client = contexts["ClientAdventure"].Container.Resolve<IClientAdventureFacade>();
            var aleah = client.Commanders.GetForTeam(0).Single();
            var troop = client.Troops.GetForCommander(aleah.Id).Single();
            // Base movement before the amulet; the waits below compare against this value plus 2
            // and then against this value alone.
            var movement = troop.Stats.Movement.GetValue();
            Send(contexts, new MoveCommanderCommand.Request(aleah.Id, new Vector2Int(5, 2)));
            // The interaction is issued from the client, and the Frames.Until below runs the
            // frames that apply it.
            client.MapEntities.GetAt<IClientMapEntity>(0, new Vector2Int(6, 1)).Interact(aleah.Id, new Vector2Int(6, 1), out _);

            // The pickup wears it; its effect goes through Aleah to her troop.
            Frames.Until(contexts, () => Peers(contexts).All(peer => peer.Troops.Get(troop.Id).Stats.Movement.GetValue() == movement + 2));
            // Moving the amulet to the stash at index 0 takes it off, which must remove the +2 on
            // both peers.
            client.Commands.RearrangeArtifact(client.Artifacts.All.Single().Id, InventorySlot.Stash, 0);
            // Waits until both peers are back at the base value; Frames.Until fails after 10
            // seconds if they never get there.
            Frames.Until(contexts, () => Peers(contexts).All(peer => peer.Troops.Get(troop.Id).Stats.Movement.GetValue() == movement));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ASoundForTheHumanTeamOnlyIsPlayedOnItsClient()
        {
            var contexts = StartGame();
            var played = new List<string>();
            // Records only PlaySoundCommand responses that the client executes, in the order they
            // are executed.
            contexts["Client"].Container.Resolve<IClientCommandProcessor>().OnResponseExecuted += response =>
            {
                if (response is PlaySoundCommand.Response sound)
                {
                    played.Add(sound.SoundKey);
                }
            };

            // As a trigger asks for it with the play-only-for-current-team option.
            contexts["Server"].Container.Resolve<IServerCommandProcessor>().ProcessServerRequest(new PlaySoundCommand.Request { SoundKey = "horn", TeamId = 0 });
            // One frame carries the response to the client.
            Host.Program.Frame(contexts);

            // Exactly one "horn" means the client of team 0 played it once.
            Assert.Equal(new[] { "horn" }, played);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ABarracksBuiltInTheHumanTeamsTownRecruitsIntoAleahsArmyAndWhatTheTreasuryLacksIsRefused()
        {
            var contexts = StartGame();
            var client = contexts["ClientAdventure"].Container.Resolve<ICommonAdventureFacade>();
            // The capital counts only if its owner is team 0; Single fails if the save holds none
            // or several such towns.
            var town = client.MapEntities.All.Single(e => e.BlueprintId == (ushort)AdventureMapEntities.HumanTownCapital && client.MapEntities.GetOwningTeamId(e.Id) == 0);
            // The town's one build site is used both for the refused building and for the
            // barracks.
            var site = client.MapEntities.GetChildEntities(town.Id).Single(e => e.HasComponent<IIsBuildSiteComponent>());

            // The marketplace costs 1500 gold, the barracks 300; the human team has 1000.
            Assert.Equal(BuildOnBuildSiteCommand.CantAfford, client.Commands.CanBuildOnBuildSite(site.Id, (ushort)AdventureMapEntities.HumanRuneSmithy).errorCode);
            // Issued through the client facade and applied by the frames that Send and
            // Frames.Until run below.
            client.Commands.BuildOnBuildSite(site.Id, (ushort)AdventureMapEntities.HumanBarracks);
            // The barracks stands when the human team's next turn begins.
            Send(contexts, new UpdateRoundDataCommand.Request(0, UpdateRoundDataAction.SetTeamAsReady));
            // Waits until the barracks appears on the client's map.
            Frames.Until(contexts, () => client.MapEntities.All.Any(e => e.BlueprintId == (ushort)AdventureMapEntities.HumanBarracks));

            // It gives the town a hundred swordsmen at 20 gold; the team has 1200 gold after the town's income.
            var aleah = client.Commanders.GetForTeam(0).Single();
            // Builds a single-stack troop list of the given size; only the size differs between
            // the refused purchase and the accepted one.
            TroopReference[] Swordsmen(int size) => new[] { new TroopReference(1, 0, size, TroopUpgradeType.Vanilla) };
            var all = new BuyTroopsCommand.Request(aleah.Id, TroopParentType.Commander, Swordsmen(100), town.Id);
            var clientId = contexts["Client"].Container.Resolve<IClientCommandProcessor>().ClientID;
            // 100 × 20 = 2000 gold is more than the 1200 the team holds, so the server refuses
            // with CantAfford.
            Assert.Equal(BuyTroopsCommand.CantAfford, contexts["Server"].Container.Resolve<IServerCommandProcessor>().ValidateRequest(all, clientId).errorCode);
            // Five cost 5 × 20 = 100 gold, leaving 1200 − 100 = 1100.
            client.Commands.BuyTroops(aleah.Id, TroopParentType.Commander, Swordsmen(5), town.GetComponent<IRecruitmentPoolComponent>());
            Host.Program.Frame(contexts);

            foreach (var peer in Peers(contexts))
            {
                // Single shows the recruits joined her existing stack: 10 before the purchase, 15
                // after it.
                Assert.Equal(15, peer.Troops.GetForCommander(aleah.Id).Single().Stats.Size);
                Assert.Equal(1100, peer.Teams.Get(0).Resources.Gold.Amount);
            }
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AleahEnteringTheAreaTriggerGetsItsObjectiveAndMessageAndTheSeriesCompletes()
        {
            var contexts = StartGame();
            var client = contexts["ClientAdventure"].Container.Resolve<ICommonAdventureFacade>();
            var triggered = new List<TriggerData>();
            // The lists record on the client everything the trigger run produced, so the
            // assertions can look for it after Send returns.
            client.Commands.OnTrigger += payload => triggered.Add(payload.TriggerData);
            var completed = new List<ICommandResponse>();
            client.Commands.OnCommand += response => completed.Add(response);
            var aleah = client.Commanders.GetForTeam(0).Single();

            // The trigger at (1, 6) fires for a commander a tile from it.
            Send(contexts, new MoveCommanderCommand.Request(aleah.Id, new Vector2Int(1, 5)));

            // Among the triggers, a message with the header "Scouts" must have fired.
            Assert.Contains(triggered, trigger => trigger.Type == TriggerType.Message && trigger.MessageData.Header == "Scouts");
            // The cast throws if the resolved manager does not implement IObjectiveProvider.
            var objectives = (IObjectiveProvider)contexts["ClientAdventure"].Container.Resolve<IStoryObjectiveManager>();
            Assert.Contains(objectives.GetAllForTeam(0), objective => objective.identifier == "DefeatAmbertina");
            // The series' end reaches the camera, which shows the HUD without a throw, and then the facade's later listeners.
            Assert.Contains(completed, response => response is TriggerSeriesCompletedCommand.Response);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void EachSkillOfferedAtAleahsLevelUpsCanBeChosen()
        {
            var contexts = StartGame();
            var client = contexts["ClientAdventure"].Container.Resolve<ICommonAdventureFacade>();
            var aleah = client.Commanders.GetForTeam(0).Single();
            // Experience enough for level 3 brings two level-ups from her starting level, so two
            // skills are chosen below.
            contexts["Server"].Container.Resolve<IServerCommandProcessor>().ProcessServerRequest(new AddCommanderXPCommand.Request(aleah.Id, CommanderLevelUtility.GetExperienceForLevel(3)));
            Host.Program.Frame(contexts);

            // The level-up offers Melee and OneMore, then what is left of them.
            var skills = contexts["ClientAdventure"].Container.Resolve<ISkillLookup>();
            // Picks index 1 of the first offer, then index 0 of the offer that follows.
            foreach (var offered in new[] { 1, 0 })
            {
                // The offer is computed with the instance's random seed, so the test sees the same
                // offer the game makes.
                client.Commands.ChooseCommanderSkill(aleah.Id, skills.GetChoosableSkills(client.Teams, aleah, client.InstanceRandomSeed)[offered]);
                // A frame after each choice updates the skill list before the next offer is
                // computed from it.
                Host.Program.Frame(contexts);
            }

            foreach (var peer in Peers(contexts))
            {
                // The skills appear in the order chosen: OneMore at index 1 of the first offer,
                // then Melee at index 0 of the second.
                Assert.Equal(new[] { SkillTypes.OneMore, SkillTypes.Melee }, peer.Commanders.Get(aleah.Id).Skills.Select(skill => skill.Skill));
            }
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ATroopRewardOfTwoNewStacksGivesAleahBothInTheirOwnSlots()
        {
            var contexts = StartGame();
            var server = contexts["ServerAdventure"].Container.Resolve<ICommonAdventureFacade>();
            var aleah = server.Commanders.GetForTeam(0).Single();
            // Aleah dismisses her swordsmen, so both her two slots are free.
            Send(contexts, new RemoveTroopCommand.Request(server.Troops.GetForCommander(aleah.Id).Single().Id));
            // Two stacks of five, with 0 and 2 as their first field; the assertion below expects
            // them in separate slots.
            var reward = new RuntimeRewardTroops();
            reward.Troops.Add(new TroopReference(0, 0, 5, TroopUpgradeType.Vanilla));
            reward.Troops.Add(new TroopReference(2, 0, 5, TroopUpgradeType.Vanilla));
            // GetRequestForReward turns the reward into the requests that grant it, reading state
            // from the server facade.
            var requests = RuntimeRewardUtilities.GetRequestForReward(RewardSource.Interaction, new RuntimeRewardDataContainer(RuntimeRewardType.Troops, reward, 0), aleah, null, null, server, null, null);
            foreach (var request in requests)
            {
                // Each request is processed directly on the server, because a reward is granted
                // there and not requested by the client.
                contexts["Server"].Container.Resolve<IServerCommandProcessor>().ProcessServerRequest(request);
            }
            Host.Program.Frame(contexts);

            foreach (var peer in Peers(contexts))
            {
                // Sorted, so only the set of slots matters: 0 and 1, one stack in each.
                Assert.Equal(new[] { 0, 1 }, peer.Troops.GetForCommander(aleah.Id).Select(troop => troop.FormationIndex).OrderBy(index => index));
            }
            Host.Program.Stop(contexts);
        }
    }
}
