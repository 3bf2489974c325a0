/*
 * Tracks whose turn it is on the adventure map. AdventureTurnManager forwards each call to the
 * AdventureRound held in the shared adventure state. AdventureRound keeps an ordered queue of
 * AdventureTurn entries, and each entry lists the teams that act together, with their ready, alive
 * and in-battle flags. Teams mark themselves ready through SetReadyState. PerformEndTurn then
 * advances the queue only once every alive team in the current turn is ready, starts a new round
 * when the index wraps, and skips turns with no alive team left to act.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
    public class AdventureTurnManager : IAdventureTurnManager
    {
        private IAdventureState _state;
        private ITeamManager _teamManager;

        public AdventureTurnManager(IAdventureState state, ITeamManager teamManager)
        {
            _state = state;
            _teamManager = teamManager;
        }

        /// <summary>
        /// True when the team has an entry in the current turn, whether that entry is alive or not.
        /// </summary>
        public bool IsInCurrentTurn(int teamId)
        {
            return _state.RoundData.CurrentTurn.Teams.FirstOrDefault(x => x.TeamId == teamId) != null;
        }

        public bool IsClientAllowedToMakeTurn(int clientId)
        {
            // A client may act when it belongs to any team of the current turn, even if that team
            // is dead or already ready.
            return GetCurrentTurn().Teams.Any(teamInfo => _teamManager.IsPlayerInTeam(clientId, teamInfo.TeamId));
        }

        public QueryEndTurnResult QueryEndTurn()
        {
            return _state.RoundData.QueryEndTurn();
        }

        public void SetReadyState(int teamId, bool isReady)
        {
            _state.RoundData.SetReadyState(teamId, isReady);
        }

        public void PerformEndTurn(AdventureRound preparedNextRound = null)
        {
            _state.RoundData.EndTurn(out bool isNewRound);

            //Switch turn queues
            if (isNewRound)
            {
                // The prepared round takes the finished round's number before NewRound increments
                // it, so round numbering continues without a jump.
                if (preparedNextRound != null)
                {
                    preparedNextRound.RoundNumber = _state.RoundData.RoundNumber;
                    preparedNextRound.NewRound();
                    _state.RoundData = preparedNextRound;
                    // Cleared so the recursive call below cannot swap the same prepared round in a
                    // second time.
                    preparedNextRound = null;
                }
                else
                {
                    _state.RoundData.NewRound();
                }
            }

            // DidAllEndTurn ignores dead teams, so a turn whose teams are all dead counts as ended
            // and the recursion skips it. For example, with queue [A],[B],[C] and B dead, ending
            // A's turn moves to B, and the recursive call moves on to C. The AllTeamsAreDead check
            // stops the recursion when nobody is alive, because every turn would then report
            // ended.
            if (_state.RoundData.CurrentTurn.DidAllEndTurn() && _state.RoundData.AllTeamsAreDead == false)
            {
                PerformEndTurn(preparedNextRound);
            }
        }

        public AdventureTurn GetCurrentTurn()
        {
            return _state.RoundData.CurrentTurn;
        }

        public AdventureTurn GetNextTurn()
        {
            return _state.RoundData.NextTurn;
        }

        public int GetRoundNumber()
        {
            return _state.RoundData.RoundNumber;
        }

        public void SetTeamAliveStatus(int teamId, bool isAlive)
        {
            // Updates every entry for the team across the whole queue, while GetTurnData finds
            // only the first.
            foreach (var turn in _state.RoundData.TurnQueue)
            {
                foreach (var team in turn.Teams)
                {
                    if (team.TeamId == teamId)
                        team.IsAlive = isAlive;
                }
            }
        }

        public void SetInBattleState(int teamId, bool isInBattle)
        {
            _state.RoundData.SetIsInBattleState(teamId, isInBattle);
        }

        public AdventureTurnTeamData GetTurnData(int teamId)
        {
            return _state.RoundData.GetTurnData(teamId);
        }
    }

    [Serializable]
    public class AdventureRound
    {
        public AdventureTurn CurrentTurn
        {
            get
            {
                // Null when the queue is null or the index is past its end.
                if (TurnQueue == null || CurrentTurnIndex >= TurnQueue.Count)
                    return null;
                return TurnQueue[CurrentTurnIndex];
            }
        }

        public bool AllTeamsAreDead => TurnQueue.All(turn => turn.Teams.All(team => team.IsAlive == false));
        
        public List<AdventureTurn> TurnQueue = new List<AdventureTurn>();
        public TurnStyle TurnStyle;
        public int RoundNumber;
        public int CurrentTurnIndex;

        /// <summary>
        /// Searches from the entry after the current one for a turn that has an alive team still to
        /// act. After the search wraps past the end, readiness no longer counts, because a new
        /// round resets it. Example: with queue [A],[B],[C], index 0, B ready and C dead, the
        /// result is A.
        /// </summary>
        public AdventureTurn NextTurn
        {
            get
            {
                int testIdex = CurrentTurnIndex + 1;
                if (AllTeamsAreDead == false)
                {
                    bool localLoopBreak = false;
                    bool didSwitchRound = false;
                    while (localLoopBreak == false)
                    {
                        if (testIdex >= TurnQueue.Count)
                        {
                            testIdex = 0;
                            didSwitchRound = true;
                        }

                        if (TurnQueue[testIdex].Teams.Any(x => x.IsAlive && (x.IsReadyToEndTurn == false || didSwitchRound)))
                        {
                            localLoopBreak = true;
                        }
                        else
                        {
                            testIdex++;
                        }
                    }
                }

                return TurnQueue[testIdex];
            }
        }

        /// <summary>
        /// Predicts what EndTurn will do without changing any state. Success is set when the
        /// current turn's alive teams are all ready. NewRound is set when that turn is last, or
        /// when no later turn has an alive team still to act. Otherwise the result keeps its
        /// defaults.
        /// </summary>
        public QueryEndTurnResult QueryEndTurn()
        {
            var result = new QueryEndTurnResult();
            if (CurrentTurn.DidAllEndTurn())
            {
                result.Success = true;
                bool newRound = CurrentTurnIndex == TurnQueue.Count - 1;
                if (newRound == false)
                {
                    for (int i = CurrentTurnIndex + 1; i < TurnQueue.Count; i++)
                    {
                        if (TurnQueue[i].Teams.Any(x => x.IsAlive && x.IsReadyToEndTurn == false))
                        {
                            break;
                        }
                        else
                        {
                            if (i == TurnQueue.Count - 1)
                            {
                                newRound = true;
                                break;
                            }
                        }
                    }
                }

                result.NewRound = newRound;
            }

            return result;
        }

        /// <summary>
        /// Throws InvalidOperationException when no turn lists the team.
        /// </summary>
        public void SetReadyState(int teamId, bool isReady)
        {
            var participantData = GetTurnData(teamId);
            if (participantData != null)
            {
                participantData.IsReadyToEndTurn = isReady;
            }
            else
            {
                throw new InvalidOperationException(string.Format("Could not find turn data for team:{0}", teamId));
            }
        }

        public void SetIsInBattleState(int teamId, bool isInBattle)
        {
            var participantData = GetTurnData(teamId);
            if (participantData != null)
            {
                participantData.IsCurrentlyInBattle = isInBattle;
            }
            else
            {
                throw new InvalidOperationException(string.Format("Could not find turn data for team:{0}", teamId));
            }
        }

        public AdventureTurnTeamData GetTurnData(int teamId)
        {
            return TurnQueue.SelectMany(turn => turn.Teams.Where(team => team.TeamId == teamId)).FirstOrDefault();
        }

        /// <summary>
        /// Advances only when every alive team of the current turn is ready. Wrapping resets the
        /// index to 0 and reports a new round, but leaves the round number for NewRound to
        /// increment.
        /// </summary>
        public void EndTurn(out bool isNewRound)
        {
            isNewRound = false;

            if (CurrentTurn.DidAllEndTurn())
            {
                CurrentTurnIndex++;
                if (CurrentTurnIndex >= TurnQueue.Count)
                {
                    CurrentTurnIndex = 0;
                    isNewRound = true;
                }
            }
        }

        /// <summary>
        /// Clears the ready and in-battle flags for every team, dead ones included, and keeps each
        /// team's alive status.
        /// </summary>
        public void NewRound()
        {
            RoundNumber++;
            foreach (var turn in TurnQueue)
            {
                foreach (var data in turn.Teams)
                {
                    data.IsReadyToEndTurn = false;
                    data.IsCurrentlyInBattle = false;
                }
            }
        }
    }

    [Serializable]
    public class AdventureTurn
    {
        public List<AdventureTurnTeamData> Teams = new List<AdventureTurnTeamData>();

        public bool DidAllEndTurn()
        {
            return Teams.Where(x => x.IsAlive).All(x => x.IsReadyToEndTurn);
        }

        /// <summary>
        /// Null means nothing is cached, which TryGetCachedStates reports as false.
        /// </summary>
        private ITeamState[] _cachedStates;

        public bool TryGetCachedStates(out ITeamState[] states)
        {
            states = _cachedStates;
            return _cachedStates != null;
        }

        public void SetCachedStates(ITeamState[] states)
        {
            _cachedStates = states;
        }
    }

    [Serializable]
    public class AdventureTurnTeamData
    {
        public int TeamId;
        public bool IsReadyToEndTurn;
        public bool IsAlive;
        public bool IsCurrentlyInBattle;
    }
}
