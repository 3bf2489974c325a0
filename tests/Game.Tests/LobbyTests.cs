/*
 * Tests lobby commands between a server and a client started in one process. The tests cover
 * consent requests and how they are settled, lobby state sync, team joining, and the shipped map's
 * rules for seats and factions. Several tests set server lobby state directly and then check what
 * the client sees or what the server's validation accepts. CollectFinalConsents has to be called
 * before a request is sent, because it records only responses executed after it subscribes.
 */
using System.Collections.Generic;
using System.Threading;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Lobby.Commands;
using Xunit;

// Every test starts the host, whose engine loop keeps its behaviours in static lists; tests that
// start it side by side interfere, so the tests of this assembly run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class LobbyTests
    {
        /// <summary>
        /// Runs frames until done; the server compresses the lobby state on a worker thread, so
        /// this waits in real time too.
        /// </summary>
        private static List<FinalConsentLobbyCommand.Response> CollectFinalConsents(IClientCommandProcessor client)
        {
            // The list is returned while the handler keeps adding to it as frames run, so callers
            // poll its Count.
            var finals = new List<FinalConsentLobbyCommand.Response>();
            client.OnResponseExecuted += r =>
            {
                if (r is FinalConsentLobbyCommand.Response final)
                {
                    finals.Add(final);
                }
            };
            return finals;
        }

        [Fact]
        public void AConsentRequestGoesToTheServerIsAnsweredByTheClientAndSettledForEveryone()
        {
            // Started without a map: these lobby commands need only the Server and Client
            // contexts.
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var finals = CollectFinalConsents(client);

            // For UGC the asker answers too: the server waits for the local client's answer, which
            // the client's consent system sends from its privilege check; the offline user has no
            // multiplayer privilege, so the answer, and the settled result, is Denied.
            client.SendRequest(new AskConsentLobbyCommand.Request(new AskConsentLobbyPayload
            {
                Type = LobbyConsentType.AskToUseUGC,
                AskingClientId = client.ClientID,
            }));
            // A single frame is not enough here because of the worker thread, so this waits until
            // a settled result arrives.
            Frames.Until(contexts, () => finals.Count > 0);

            // Exactly one settled result must reach the client.
            var final = Assert.Single(finals);
            Assert.Equal(LobbyConsentType.AskToUseUGC, final.Payload.Type);
            Assert.Equal(client.ClientID, final.Payload.AskingClientId);
            Assert.Equal(LobbyConsentResponseType.Denied, final.Payload.LobbyConsentResponseType);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AskingAloneIsGrantedAtOnceAndOnlyTheServerMaySettle()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var server = contexts["Server"].Container.Resolve<IServerCommandProcessor>();
            var finals = CollectFinalConsents(client);

            // A join request has the asker left out of the responders; alone in the lobby, there is
            // nobody to wait for.
            client.SendRequest(new AskConsentLobbyCommand.Request(new AskConsentLobbyPayload
            {
                Type = LobbyConsentType.AskToJoin,
                AskingClientId = client.ClientID,
            }));
            // One frame is enough, since no other client has to answer; the assertion right after
            // relies on this.
            Host.Program.Frame(contexts);
            Assert.Equal(LobbyConsentResponseType.Success, Assert.Single(finals).Payload.LobbyConsentResponseType);

            // A client may neither settle a request nor answer one as the server.
            var settle = new FinalConsentLobbyCommand.Request(new RespondToConsentLobbyPayload { Type = LobbyConsentType.AskToJoin });
            // The same settle request fails with the client's id and passes with -1 as the sender.
            Assert.False(server.ValidateRequest(settle, client.ClientID).success);
            Assert.True(server.ValidateRequest(settle, -1).success);
            // An ask sent with -1 as the sender is refused, so that sender may settle a request
            // but may not ask.
            Assert.False(server.ValidateRequest(new AskConsentLobbyCommand.Request(new AskConsentLobbyPayload()), -1).success);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheClientsLobbyStateIsSyncedFromTheServer()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var serverLobby = contexts["Server"].Container.Resolve<IServerLobbyFacade>();
            var clientLobby = contexts["Client"].Container.Resolve<IClientLobbyFacade>();
            // Set on the server only, so the client can learn these values only through the sync.
            serverLobby.HandshakeState = LobbyHandshakeState.Handshaking;
            serverLobby.HandshakingClient = 5;

            client.SendRequest(new RequestLobbyStateSyncCommand.Request());
            // Waits until the value 5 has reached the client's lobby.
            Frames.Until(contexts, () => clientLobby.HandshakingClient == 5);

            Assert.Equal(LobbyHandshakeState.Handshaking, clientLobby.HandshakeState);
            Assert.Equal(5, clientLobby.HandshakingClient);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void JoiningATeamNamesThatTeamAndGivesItToTheClient()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var serverLobby = contexts["Server"].Container.Resolve<IServerLobbyFacade>();
            var teams = contexts["Server"].Container.Resolve<IServerTeamManager>();
            // The name of the team whose index equals the client id, captured to show that the
            // join renames team 0 only.
            var otherName = teams.Get(client.ClientID).Name;

            // Called on the server facade directly instead of being sent as a request.
            serverLobby.JoinTeam(0, client.ClientID, "Ann");

            Assert.Equal("Ann", teams.Get(0).Name);
            Assert.Equal(otherName, teams.Get(client.ClientID).Name);
            Assert.True(teams.IsPlayerInTeam(client.ClientID, 0));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheShippedMapsLobbyRefusesItsAiSeatATakenSeatAndAFactionTheDataLacks()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            // Opens a lobby for a new game on the shipped map; the out value is not needed.
            Host.Lobby.Open(contexts, new[] { "new", Host.Program.ShippedMap }, out _);
            var lobby = contexts["Client"].Container.Resolve<IClientLobbyFacade>();
            var serverLobby = contexts["Server"].Container.Resolve<IServerLobbyFacade>();
            var id = lobby.LocalClientId;

            // Team 1 is held by the AI, so joining it is refused before any request is sent.
            Assert.Equal(JoinTeamLobbyCommand.RequestValidator.CantJoinTeamWithAI, lobby.Commands.CanJoinTeam(1, id).errorCode);
            lobby.Commands.JoinTeam(0, id);
            Frames.Until(contexts, () => lobby.IsClientInTeam(0, id));
            // Team 0 is now taken by this client, so a second join is refused as TeamIsNotEmpty.
            Assert.Equal(JoinTeamLobbyCommand.RequestValidator.TeamIsNotEmpty, lobby.Commands.CanJoinTeam(0, id).errorCode);

            // Arleon (1) and Loth (2) are shipped; faction 3 is not.
            Assert.False(lobby.Commands.CanSetFaction(0, 3).success);
            lobby.Commands.SetFaction(0, 3);
            // Picks whichever shipped faction team 0 does not have yet, so the change can be
            // observed.
            var other = serverLobby.GetTeamState(0).FactionIndex == 1 ? 2 : 1;
            lobby.Commands.SetFaction(0, other);
            Frames.Until(contexts, () => lobby.GetTeamState(0).FactionIndex == other);
            // The server's state matches the client's, so the change went through the server.
            Assert.Equal(other, serverLobby.GetTeamState(0).FactionIndex);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AReadyHostDoesNotBlockAnotherClientsPartnershipChangeForItsOwnTeam()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            Host.Lobby.Open(contexts, new[] { "new", Host.Program.ShippedMap }, out _);
            var lobby = contexts["Client"].Container.Resolve<IClientLobbyFacade>();
            var serverLobby = contexts["Server"].Container.Resolve<IServerLobbyFacade>();
            var server = contexts["Server"].Container.Resolve<IServerCommandProcessor>();
            lobby.Commands.JoinTeam(0, lobby.LocalClientId);
            Frames.Until(contexts, () => lobby.IsClientInTeam(0, lobby.LocalClientId));
            // Team 0 is marked ready on the server directly.
            serverLobby.GetTeamState(0).IsReadyToStart = true;
            // Another client takes team 1 as a human.
            serverLobby.JoinTeam(1, 5, "Bo");
            // With its AI switched off, team 1 is a human seat held by client 5.
            serverLobby.GetTeamState(1).AiMode = SongsOfConquest.Common.Ai.AiMode.Off;

            // Validated as coming from client 5: changing team 1's partnership is allowed even
            // though team 0's owner is ready.
            Assert.True(server.ValidateRequest(new SetPartnershipIndexLobbyCommand.Request(1, 0), 5).success);
            Host.Program.Stop(contexts);
        }
    }
}
