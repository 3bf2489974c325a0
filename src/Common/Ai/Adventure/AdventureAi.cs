/*
 * Drives a server-side AI player on the adventure map by asking a reasoner for a decision for the
 * current team and then executing the chosen option. Initialize subscribes to command, turn, sync,
 * game-over, scene-load and optional troop-placement events, and Dispose stops activity and
 * removes the same handlers. Those events set the _isActive and _isGameOver flags and the current
 * team, then call TryStartThinkLoop, which runs MakeDecision only when every readiness check
 * passes. MakeDecision chains itself: a completed, aborted or empty result clears
 * _isMakingDecision and tries again, so passes run one at a time until a flag stops them. A
 * stopwatch times each AI turn for analytics, starting on a new AI turn and reporting on the next
 * turn change.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Analytics;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class AdventureAi : IInitializable, IDisposable, IAdventureAi
    {
        /// <summary>
        /// Only the Server location ever thinks; on any other location IsReadyToThink is always
        /// false.
        /// </summary>
        private readonly BindingLocation _location;
        private readonly IAiReasoner<ITeamState> _reasoner;
        private readonly ICommonAdventureFacade _adventureFacade;
        private readonly IAttackCommanderReactiveSystem _attackReactiveSystem;
        private readonly IAiAnalyticsEventsController _analytics;
        private readonly ISceneLoader _sceneLoader;

        /// <summary>
        /// Gates thinking; set by sync completion, new turns, finished human placement and some
        /// command responses, and cleared by Inactivate.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// True from the start of MakeDecision until its reasoner or execution callback finishes;
        /// it keeps passes from overlapping and tells AbortAll whether anything is in flight.
        /// </summary>
        private bool _isMakingDecision;
        /// <summary>
        /// Set only by HandleGameOver; nothing in this class clears it, so the AI stays stopped
        /// afterwards.
        /// </summary>
        private bool _isGameOver;
        
        /// <summary>
        /// Times one AI turn, from the new-turn event that gives an AI player the turn to the next
        /// new-turn event.
        /// </summary>
        private System.Diagnostics.Stopwatch _turnTimer = new System.Diagnostics.Stopwatch();
        
        private ITeamState _currentTeam;
        private ITeamState CurrentTeam
        {
            get
            {
                // it's possible that on a new turn, we call event handlers for UI compose in a order
                // where UI can query our current team before we handle that new turn call
                // so in this case, grab current team lazily and store it
                if (_currentTeam == null)
                {
                    UpdateCurrentTeam();
                }
                return _currentTeam;
            }
        }

        /// <summary>
        /// Invoked just before a chosen option executes, with round, turn, the team's own
        /// commanders and troops, and every team, commander and troop outside its partnership.
        /// </summary>
        public Action<AiDecisionMadePayload> OnAboutToExecute { get; set; }

        /// <summary>
        /// The reasoner is the one bound under the id ai_scripted_team_reasoner; the attack
        /// reactive system is optional and may be null, which Initialize and Dispose check.
        /// </summary>
        [Inject]
        public AdventureAi(BindingLocation location,
                           [Inject(Id = "ai_scripted_team_reasoner")] IAiReasoner<ITeamState> reasoner,
                           ICommonAdventureFacade adventureFacade,
                           [InjectOptional] IAttackCommanderReactiveSystem attackReactiveSystem,
                           [Inject] IAiAnalyticsEventsController analytics,
                           [Inject] ISceneLoader sceneLoader)
        {
            _location = location;
            _reasoner = reasoner;
            _adventureFacade = adventureFacade;
            _attackReactiveSystem = attackReactiveSystem;
            _analytics = analytics;
            _sceneLoader = sceneLoader;
        }

        private void UpdateCurrentTeam()
        {
            // Takes the first team whose turn it is, or null when there is none; that team may be
            // human, which IsReadyToThink filters through AiMode.
            _currentTeam = _adventureFacade.Teams.CurrentTeams.FirstOrDefault();
        }

        public void Initialize()
        {
            _adventureFacade.Commands.OnSyncAdventureStateComplete += HandleSyncAdventureStateComplete;
            _adventureFacade.Commands.OnCommand += HandleCommandExecuted;
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
            _adventureFacade.Commands.OnTurnQueueUpdated += HandleTurnStyleUpdate;
            _adventureFacade.Commands.OnGameOver += HandleGameOver;
            _sceneLoader.OnSceneLoadStarted += HandleSceneLoadStarted;

            if (_attackReactiveSystem != null)
            {
                _attackReactiveSystem.WaitingForHumanTroopPlacement += HandleWaitingForHumanPlacement;
                _attackReactiveSystem.HumanTroopPlacementCompleted += HandleHumanPlacementCompleted;
            }
        }

        public void Dispose()
        {
            // Aborts any in-flight pass before unsubscribing, so a late reasoner callback finds
            // _isActive false and exits.
            Inactivate();

            _adventureFacade.Commands.OnSyncAdventureStateComplete -= HandleSyncAdventureStateComplete;
            _adventureFacade.Commands.OnCommand -= HandleCommandExecuted;
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
            _adventureFacade.Commands.OnTurnQueueUpdated -= HandleTurnStyleUpdate;
            _adventureFacade.Commands.OnGameOver -= HandleGameOver;
            _sceneLoader.OnSceneLoadStarted -= HandleSceneLoadStarted;

            if (_attackReactiveSystem != null)
            {
                _attackReactiveSystem.WaitingForHumanTroopPlacement -= HandleWaitingForHumanPlacement;
                _attackReactiveSystem.HumanTroopPlacementCompleted -= HandleHumanPlacementCompleted;
            }
        }

        private void TryStartThinkLoop()
        {
            if (!IsReadyToThink())
            {
                return;
            }

            MakeDecision();
        }

        private bool IsReadyToThink()
        {
            // Server side, active, a current team whose AiMode isn't None, no pass running and the
            // game not over must all hold; reading CurrentTeam may lazily fill _currentTeam.
            return _location == BindingLocation.Server
                && _isActive
                && CurrentTeam != null
                && CurrentTeam.AiMode != AiMode.None
                && !_isMakingDecision
                && !_isGameOver;
        }

        private void Inactivate()
        {
            _isActive = false;
            // Shared by scene load, waiting for human troop placement, battle start and Dispose.
            AbortAll();
        }

        /// <summary>
        /// Runs one reasoning pass without checking IsReadyToThink itself; TryStartThinkLoop
        /// applies that gate before calling here.
        /// </summary>
        public void MakeDecision()
        {
            // Set before Think so an event arriving while reasoning is pending cannot start a
            // second pass.
            _isMakingDecision = true;

            _reasoner.Think(CurrentTeam).Wait(payload =>
            {
                // re-check the game is over or if the state has changed we should no longer execute
                if (!_isActive || _isGameOver)
                {
                    _isMakingDecision = false;
                    return;
                }

                // A pass the reasoner reports as aborted clears the flag and retries at once; the
                // retry still goes through the readiness checks.
                if (payload != null && payload.Aborted)
                {
                    _isMakingDecision = false;
                    TryStartThinkLoop();
                    return;
                }

                if (payload?.Option != null)
                {
                    // The deciding team's id is captured so each filter below keeps the teams,
                    // commanders and troops for which IsInPartnership with that id is false.
                    int currentTeamId = CurrentTeam.Id;
                    OnAboutToExecute?.SafeInvoke(new AiDecisionMadePayload(
                        _adventureFacade.Teams.CurrentRound,
                        _adventureFacade.Teams.CurrentTurn,
                        CurrentTeam,
                        _adventureFacade.Teams.All.Where(t => !_adventureFacade.Teams.IsInPartnership(t.Id, currentTeamId)).ToArray(),
                        _adventureFacade.Commanders.GetForTeam(currentTeamId, false, false),
                        _adventureFacade.Commanders.All.Where(t => !_adventureFacade.Teams.IsInPartnership(t.TeamId, currentTeamId)).ToArray(),
                        _adventureFacade.Troops.GetForTeam(currentTeamId),
                        _adventureFacade.Troops.All.Where(t => !_adventureFacade.Teams.IsInPartnership(t.TeamId, currentTeamId)).ToArray(),
                        payload.Option));
                    TryLogDecision(payload.Option);
                    // _isMakingDecision stays true during execution and is cleared only when
                    // Execute completes, after which the loop tries the next decision.
                    payload.Option.Execute().Wait(()=>
                    {
                        _isMakingDecision = false;
                        TryStartThinkLoop();
                    });
                }
                else if (!_isGameOver)
                {
                    // A null payload or one without an option lands here; the loop logs and
                    // retries rather than stopping.
                    UnityEngine.Debug.LogWarning("Adventure AI: Undefined situation for production, think loop returned no options to choose from. You can ignore this if you re-ran calculations from the options debugger");
                    _isMakingDecision = false;
                    TryStartThinkLoop();
                }
                else
                {
                    UnityEngine.Debug.Log("Adventure AI: Game over, stop think loop");
                }
            });
        }

        private void TryLogDecision(IAiOption<IDecisionInput> option)
        {
            // Only options implementing IAiDebuggableOption are logged, under their debug name.
            if (option is IAiDebuggableOption debuggable)
            {
                AiDebugLogger.LogExecution(option, debuggable.Name);
            }
        }

        private void TryToStartTurnAnalytics(OnNewTurnPayload payload)
        {
            // Timing starts only when the new turn's first team is a living AI player.
            if (IsAiTurn(payload.NewTurn))
            {
                if (_turnTimer.IsRunning)
                {
                    UnityEngine.Debug.LogWarning("Turn timer already running, at this point it should be stopped and collected");
                    return;
                }

                // Restart zeroes the elapsed time before starting, so each report covers a single
                // turn.
                _turnTimer.Restart();
            }
        }
        
        private void TryToCollectTurnAnalytics(OnNewTurnPayload payload)
        {
            // A running timer means the turn that just ended was timed; the report uses the old
            // turn's first team and the old round number.
            if (_turnTimer.IsRunning)
            {
                var aiPlayer = GetAiPlayer(payload.OldTurn);
                if (aiPlayer != null)
                {
                    _analytics.TurnReport(aiPlayer, payload.OldRoundNumber, _turnTimer.Elapsed);
                }
                // Stopped even when no AI player is found, so the next AI turn starts a fresh
                // measurement.
                _turnTimer.Stop();
            }
        }

        private bool IsAiTurn(AdventureTurn turn)
        {
            var team = GetAiPlayer(turn);
            return team != null && team.IsAiPlayer() && team.IsAlive;
        }

        private bool IsNeutralTeamTurn(OnNewTurnPayload payload)
        {
            // Every team in the turn must be neutral; an empty team list also counts, since All on
            // an empty sequence returns true.
            return payload.NewTurn.Teams.All(x => _adventureFacade.Teams.Get(x.TeamId).GetIsNeutral());
        }

        private ITeamState GetAiPlayer(AdventureTurn turn)
        {
            // Only the turn's first team is considered; the result is null when the turn has no
            // teams or that team isn't an AI player, and liveness is not checked here.
            if (!turn.Teams.Any())
            {
                return null;
            }

            var activeTurn = turn.Teams.FirstOrDefault();
            if (activeTurn == null)
            {
                return null;
            }

            var aiPlayer = _adventureFacade.Teams.Get(activeTurn.TeamId);
            if (!aiPlayer.IsAiPlayer())
            {
                return null;
            }

            return aiPlayer;
        }

        private void AbortAll()
        {
            // Aborts only while a pass is in flight; _isMakingDecision itself is cleared later by
            // the Think callback, not here.
            if (_isMakingDecision)
            {
                _reasoner.Abort(AbortMode.Immediate);
            }
        }

        private void HandleSceneLoadStarted()
        {
            Inactivate();
        }
        private void HandleWaitingForHumanPlacement()
        {
            Inactivate();
        }

        private void HandleHumanPlacementCompleted()
        {
            // Only re-enables thinking; the loop resumes on the next event that calls
            // TryStartThinkLoop.
            _isActive = true;
        }

        private void HandleSyncAdventureStateComplete(OnSyncAdventureStateCompletePayload a)
        {
            // Like placement completion, this only marks the AI active without starting a pass.
            _isActive = true;
        }

        private void HandleGameOver()
        {
            // Any reasoner callback still pending sees this flag and stops without executing.
            _isGameOver = true;
            AbortAll();
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            // Collected first so the report belongs to the turn that just ended, before this turn
            // may restart the timer.
            TryToCollectTurnAnalytics(payload);
            
            // Neutral turns leave the current team and the active flag untouched and start no
            // timing.
            if (IsNeutralTeamTurn(payload))
            {
                return;
            }

            _isActive = true;

            var aiPlayer = GetAiPlayer(payload.NewTurn);
            if (aiPlayer != null && !aiPlayer.IsAlive)
            {
                UnityEngine.Debug.LogWarning(
                    "New turn provided a dead AI player - it should not be able to get the turn if it's dead");
            }

            // Only a living AI player becomes current; otherwise null is stored, and the next read
            // of CurrentTeam refills it from the facade's current teams.
            _currentTeam = aiPlayer != null && aiPlayer.IsAlive? aiPlayer: null;

            // Any pass still running from the previous turn is asked to abort.
            AbortAll();
            
            TryToStartTurnAnalytics(payload);
        }

        private void HandleTurnStyleUpdate(OnTurnQueueUpdatedPayload a)
        {
            // Re-reads the current team whenever the turn queue changes.
            UpdateCurrentTeam();
        }

        private void HandleCommandExecuted(ICommandResponse r)
        {
            // Every command response is a chance to think again, still guarded by IsReadyToThink.
            switch (r)
            {
                // Sync finishing for all clients, a battle being finalized or a team being killed
                // reactivate the AI before it tries to think.
                case SyncAdventureStateAllClientsCompleteCommand.Response _:
                case FinalizeBattleCommand.Response _:
                case KillTeamCommand.Response _:
                    _isActive = true;
                    TryStartThinkLoop();
                    break;
                // A battle starting stops the adventure AI and aborts any pass in flight until a
                // later response reactivates it.
                case InitiateBattleCommand.Response _:
                    Inactivate();
                    break;
                default:
                    TryStartThinkLoop();
                    break;
            }
        }
    }
}
