/*
 * Checks chat between the client's adventure chat system and the server's ChatCommand validation
 * in scenes started by Host.Program. Each test first binds the local client to a team with
 * ForceJoin, because both sending and the server's checks depend on that team. Messages sent from
 * the client are collected by running host frames until GetMessagesForTeam returns any, for at
 * most 20 frames. The last test gives both adventure states the same teams and partnership, so the
 * server's view and the client's delivery agree.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Chat;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;
using Xunit;

namespace Game.Tests
{
    public class ChatTests
    {
        [Fact]
        public void AMessageToAlliesReachesTheSendersTeamOnly()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var clientId = contexts["Client"].Container.Resolve<IClientCommandProcessor>().ClientID;
            contexts["Server"].Container.Resolve<IServerTeamManager>().ForceJoin(clientId, 0);
            var chat = contexts["ClientAdventure"].Container.Resolve<IClientChatSystem>();

            // The text is 63 characters long.
            chat.SendMessageToAllies("Hold the bridge until the next turn, all of you, no matter what", 0);
            var received = new List<ChatMessage>();
            // The loop stops after the first call that fills the list, so a later frame cannot add
            // the same message a second time.
            for (int i = 0; i < 20 && received.Count == 0; i++)
            {
                Host.Program.Frame(contexts);
                chat.GetMessagesForTeam(0, received);
            }

            // Cut to 60 characters; team 1 is no ally of team 0, so it gets nothing.
            var message = Assert.Single(received);
            // Counting through: "no matter" ends at character 58, the space is 59 and "w" is 60,
            // so the last three characters are cut.
            Assert.Equal("Hold the bridge until the next turn, all of you, no matter w", message.Message);
            Assert.Equal(0, message.SenderTeamId);
            Assert.Equal(ChatMessageType.Allies, message.Type);
            var team1 = new List<ChatMessage>();
            chat.GetMessagesForTeam(1, team1);
            Assert.Empty(team1);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void OnlyTheTeamsClientOrTheServerForAComputerTeamMaySpeak()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var clientId = contexts["Client"].Container.Resolve<IClientCommandProcessor>().ClientID;
            var server = contexts["Server"].Container.Resolve<IServerCommandProcessor>();
            var teams = contexts["Server"].Container.Resolve<IServerTeamManager>();
            teams.ForceJoin(clientId, 0);
            // The requests differ only in SenderTeamId. Validation depends on that id and on who
            // sends, the client's id or -1.
            ChatCommand.Request Speak(int team) => new ChatCommand.Request { SenderTeamId = team, Type = ChatMessageType.All, Message = "hi" };

            // With the client on team 0, it may speak for team 0 but not for team 1, and the
            // server may send with team -1.
            Assert.True(server.ValidateRequest(Speak(0), clientId).success);
            Assert.False(server.ValidateRequest(Speak(1), clientId).success);
            Assert.True(server.ValidateRequest(Speak(-1), -1).success);
            // Once team 0 is computer-controlled, its own client is refused, and the server may
            // now speak for it.
            teams.SetComputerControlled(0, true);
            Assert.False(server.ValidateRequest(Speak(0), clientId).success);
            Assert.True(server.ValidateRequest(Speak(0), -1).success);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AMessageToAlliesReachesThePartnersUnderThePlatformsNameOfTheSender()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var clientId = contexts["Client"].Container.Resolve<IClientCommandProcessor>().ClientID;
            // The client joins team 1, the sender's team in the partnership built below.
            contexts["Server"].Container.Resolve<IServerTeamManager>().ForceJoin(clientId, 1);
            // The same two teams and the partnership of teams 1 and 2 go into the server's and the
            // client's adventure states. Server and client both check who receives an allies
            // message, so both need this setup.
            foreach (var scene in new[] { "ServerAdventure", "ClientAdventure" })
            {
                var state = contexts[scene].Container.Resolve<IAdventureState>();
                var factory = contexts[scene].Container.Resolve<IAdventureStateFactory>();
                state.Teams.Add(factory.CreateTeam(1, 0, 0, "One"));
                state.Teams.Add(factory.CreateTeam(2, 1, 0, "Two"));
                state.AddPartnership(new PartnershipState(1, new[] { 1, 2 }));
            }
            var adventure = contexts["ClientAdventure"].Container;
            var chat = adventure.Resolve<IClientChatSystem>();

            chat.SendMessageToAllies("hi", 1);
            var received = new List<ChatMessage>();
            for (int i = 0; i < 20 && received.Count == 0; i++)
            {
                Host.Program.Frame(contexts);
                chat.GetMessagesForTeam(2, received);
            }

            // The expected sender name is asked of the same platform name manager for the first
            // team in the client's state.
            var name = adventure.Resolve<IPlatformNameManager>().GetName(adventure.Resolve<IAdventureState>().Teams[0]);
            Assert.Equal(name, Assert.Single(received).SenderPlayerName);
            Host.Program.Stop(contexts);
        }
    }
}
