/*
 * Subscribes to incoming chat messages, battle results and adventure setup in Initialize, and
 * unsubscribes in Dispose. Chat and battle events both go through ValidateTeams, which pairs a
 * computer team with a human team, before anything is said. Greetings are tracked per computer
 * team in _alreadyGreeted and sent after a short random delay, while battle reactions are sent at
 * once. The game mode is checked when an event arrives and again when a message is actually sent.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Chat;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Server.Ai
{
    /// <summary>
    /// Sends short chat lines as a computer team to a human opponent: one greeting per computer
    /// team per setup, and sometimes a reaction after a battle between a human and a computer team.
    /// Nothing is sent in campaign mode.
    /// </summary>
    public class AiChatBot : IDisposable, IInitializable
    {
        [Inject] private readonly IServerAdventureFacade _adventureFacade = default;
        [Inject] private readonly ITeamManager _teamManager = default;
        [Inject] private readonly IServerChatSystem _chat = default;
        [Inject] private readonly IAsyncTaskProcessor _asyncProcessor = default;
        [Inject] private readonly ITime _time = default;
        
        /// <summary>
        /// Random.Next excludes its upper bound, so the delay drawn from this range is 1, 2 or 3.
        /// </summary>
        static (int, int) _naturalChatDelaySeconds = (1, 4);
        static readonly string[] _greets = { "Hello", "Hi", "glhf", "Hejsan" };
        static readonly string[] _rareGreets = { "GREETINGS FELLOW HUMANS!" };

        HashSet<int> _alreadyGreeted = new HashSet<int>();
        /// <summary>
        /// A fixed seed makes the sequence of greeting picks, rare-greeting rolls and delays repeat
        /// for each new instance.
        /// </summary>
        Random _rnd = new Random(984774743);

        /// <summary>
        /// Set in Dispose so that a delayed send firing afterwards does nothing.
        /// </summary>
        private bool _isDisposed = false;
        
        public void Initialize()
        {
            _chat.OnTeamReceivedMessage += HandleTeamReceivedMessage;
            _adventureFacade.Commands.OnBattleResult += HandleBattleResult;
            _adventureFacade.OnSetup += HandleOnSetup;
        }
        
        public void Dispose()
        {
            _isDisposed = true;
            _chat.OnTeamReceivedMessage -= HandleTeamReceivedMessage;
            _adventureFacade.Commands.OnBattleResult -= HandleBattleResult;
            _adventureFacade.OnSetup -= HandleOnSetup;
        }

        
        /// <summary>
        /// Any setup clears the greeted set, so every computer team can greet again after it.
        /// </summary>
        void HandleOnSetup(SetupReason _) => _alreadyGreeted.Clear();

        void HandleTeamReceivedMessage(int recipientTeamId, ChatMessage message)
        {
            if (!IsValidModeForChat()) return;
            
            var recipientTeam = _teamManager.Get(recipientTeamId);
            var senderTeam = _teamManager.Get(message.SenderTeamId);

            var validated = ValidateTeams(senderTeam, recipientTeam);
            if (!validated.Valid) return;

            // HashSet.Add returns false for a team already present, so each computer team greets
            // at most once per setup.
            if (!_alreadyGreeted.Add(validated.AiPlayer.TeamID)) return;

            // Next(0, 1000) == 1 matches one value in a thousand, so the rare greeting is picked
            // about once per thousand greetings; the greeting is sent with the recipient's team id
            // as its sender.
            var rareGreet = _rnd.Next(0, 1000) == 1;
            SendMessageWithNaturalDelay(rareGreet ? _rareGreets.Random((uint)_rnd.Next(1, 10000)) : _greets.Random((uint)_rnd.Next(0, 10000)), recipientTeamId);
        }

        void HandleBattleResult(IBattleResult battleResult)
        {
            if (!IsValidModeForChat()) return;
            
            var attackTeam = _teamManager.Get(battleResult.Statistics.Attacker.TeamId);
            var defencTeam = _teamManager.Get(battleResult.Statistics.Defender.TeamId);

            var winningTeamId = GetWinningTeamId(battleResult);

            var validated = ValidateTeams(attackTeam, defencTeam);
            // A valid pair gets a reaction only when Next(0, 5) returns 1, so about one battle in
            // five.
            if (validated.Valid && _rnd.Next(0, 5) == 1)
            {
                // The message is sent as the computer team's id, the first team ValidateTeams
                // returns; the else branch also covers a draw, where no side won (-1).
                if (winningTeamId == validated.AiPlayer.TeamID) SendMessage(":)", validated.AiPlayer.TeamID);
                else if (winningTeamId != validated.AiPlayer.TeamID) SendMessage("GG", validated.AiPlayer.TeamID);
            }
        }

        private bool IsValidModeForChat()
        {
            return _adventureFacade.Level.StartInfo.Mode != AdventureGameMode.Campaign;
        }

        /// <summary>
        /// Returns the attacker's team id if the attacker won, otherwise the defender's if the
        /// defender won, otherwise -1; the attacker's victory is checked first.
        /// </summary>
        int GetWinningTeamId(IBattleResult battleResult)
        {
            var winningTeamId = -1;
            if (battleResult.Statistics.Attacker.Outcome == BattleOutcome.Victory)
                winningTeamId = battleResult.Statistics.Attacker.TeamId;
            else if (battleResult.Statistics.Defender.Outcome == BattleOutcome.Victory)
                winningTeamId = battleResult.Statistics.Defender.TeamId;
            return winningTeamId;
        }

        (bool Valid, ITeam AiPlayer, ITeam HumanPlayer) ValidateTeams(ITeam team1, ITeam team2)
        {
            // Valid only when both teams exist, both have adventure state, neither is neutral and
            // exactly one is computer controlled; the computer team is returned as AiPlayer
            // whichever argument it was, and two computer or two human teams give Valid false with
            // both teams null.
            var returnValue = (Valid: false, AiPlayer: (ITeam)null, HumanPlayer: (ITeam)null);

            if (team1 == null || team2 == null)
                return returnValue;
            
            var teamState1 = _adventureFacade.Teams.Get(team1.TeamID);
            var teamState2 = _adventureFacade.Teams.Get(team2.TeamID);
            if (teamState1 == null || teamState2 == null)
                return returnValue;

            if (teamState1.GetIsNeutral() || teamState2.GetIsNeutral())
                return returnValue;
            
            if (team1.IsComputerControlled && !team2.IsComputerControlled)
                returnValue = (true, team1, team2);
            else if (team2.IsComputerControlled && !team1.IsComputerControlled)
                returnValue = (true, team2, team1);
            
            return returnValue;
        }

        void SendMessageWithNaturalDelay(string message, int asTeam)
        {
            var msg = message;
            // The lambda captures msg and asTeam; SendMessage repeats the disposal and mode checks
            // when the delay ends.
            _asyncProcessor.Delay(_rnd.Next(_naturalChatDelaySeconds.Item1, _naturalChatDelaySeconds.Item2), _time).Wait(() => SendMessage(msg, asTeam));
        }

        void SendMessage(string message, int asTeam)
        {
            if (_isDisposed) return;
            if (!IsValidModeForChat()) return;
            
            // Sent to every player, not only the opposing team.
            _chat?.SendMessageToAll(message, asTeam);
        }
    }
}
