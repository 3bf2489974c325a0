/*
 * Runs the battle AI's think loop on the server, driven by battle events. Initialize subscribes to
 * battle begin, new turn, battle over, AI mode change and scene load, and Dispose unsubscribes.
 * Begin and new turn record the current team and commander, then try to start a decision. Each
 * finished, aborted or empty decision clears the in-progress flag and tries again, so the loop
 * keeps going until IsReadyToThink fails. Battle over, scene loading and Dispose deactivate the
 * loop and abort the reasoner.
 */
using System;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle
{
    public class BattleAi: IInitializable, IDisposable
    {
        /// <summary>
        /// Only the Server location lets the loop think; under any other binding every handler
        /// stays idle.
        /// </summary>
        private readonly BindingLocation _location;
        
        private readonly IAiReasoner<ICommanderState> _reasoner;
        private readonly ICommonBattleFacade _battleFacade;
        private readonly ISceneLoader _sceneLoader;

        private bool _isActive = false;
        /// <summary>
        /// Stays true from MakeDecision until its Think callback finishes. It blocks a second
        /// concurrent decision and makes HandleNewTurn abort rather than start.
        /// </summary>
        private bool _isMakingDecision = false;
        private ITeamState _currentTeam = null!;
        private ICommanderState _currentCommander = null!;

        [Inject]
        public BattleAi(
            BindingLocation location, 
            [Inject(Id = "ai_commander_reasoner")] IAiReasoner<ICommanderState> reasoner,
            ICommonBattleFacade battleFacade,
            [Inject] ISceneLoader sceneLoader)
        {
            _location = location;
            _reasoner = reasoner;
            _battleFacade = battleFacade;
            _sceneLoader = sceneLoader;
        }

        public void Initialize()
        {
            _battleFacade.Commands.OnNewTurn += HandleNewTurn;
            _battleFacade.Commands.OnBeginBattle += HandleBeginBattle;
            _battleFacade.Commands.OnBattleOver += HandleBattleOver;
            _battleFacade.Commands.OnAiModeChanged += HandleAiModeChanged;
            _sceneLoader.OnSceneLoadStarted += HandleSceneLoadStarted;
        }

        public void Dispose()
        {
            // Deactivation comes first, so a retry from an abort callback finds the loop inactive
            // and starts nothing.
            Inactivate();
            _battleFacade.Commands.OnNewTurn -= HandleNewTurn;
            _battleFacade.Commands.OnBeginBattle -= HandleBeginBattle;
            _battleFacade.Commands.OnBattleOver -= HandleBattleOver;
            _battleFacade.Commands.OnAiModeChanged -= HandleAiModeChanged;
            _sceneLoader.OnSceneLoadStarted -= HandleSceneLoadStarted;
        }

        private void HandleSceneLoadStarted()
        {
            Inactivate();
        }

        private void HandleBeginBattle()
        {
            _currentTeam = _battleFacade.Teams.Current;
            _currentCommander = _battleFacade.Commanders.Current;
            _isActive = true;
            // Clears any in-progress flag left from before, so the first decision of this battle
            // is not blocked.
            _isMakingDecision = false;
            
            TryStartThinkLoop();
        }

        private void HandleBattleOver(OnBattleOverPayload payload)
        {
            Inactivate();
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            _currentTeam = _battleFacade.Teams.Get(payload.NewTeamId);
            _currentCommander = _battleFacade.Commanders.Current;
            
            // A running decision is aborted, not restarted. Its callback clears the flag and calls
            // TryStartThinkLoop, which then thinks for the team just recorded.
            if (_isMakingDecision)
            {
                AbortAll();
            }
            else
            {
                TryStartThinkLoop();
            }
        }

        private void AbortAll()
        {
            _reasoner.Abort();
        }

        private void TryStartThinkLoop()
        {
            if (IsReadyToThink())
            {
                MakeDecision();
            }
        }

        private bool IsReadyToThink()
        {
            // The active check comes before _currentTeam.AiMode, so an AI mode change before the
            // battle begins does not read the still-null team.
            return _location == BindingLocation.Server &&
                _isActive &&
                _currentTeam.AiMode != AiMode.None &&
                !_isMakingDecision;
        }

        private void MakeDecision()
        {
            // Set before Think, so a new turn that arrives during the wait aborts this decision
            // instead of starting a second one.
            _isMakingDecision = true;
                
            var currentTeam = _battleFacade.Teams.Get(_currentCommander.TeamId);

            float initialScore = 0;

            // Scoring starts at 0. All three branches of the callback clear the flag and retry.
            _reasoner.Think(_currentCommander, initialScore)
                .Wait(payload =>
                {
                    // The null-conditional check sends a null payload to the final warning branch
                    // instead of throwing.
                    if (payload?.Aborted == true)
                    {
                        _isMakingDecision = false;
                        TryStartThinkLoop();
                    }
                    else if(payload?.Option != null)
                    {
                        TryLogDecision(payload.Option);
                        // The flag stays set until the option's execution completes, so no new
                        // decision overlaps a running action.
                        payload.Option.Execute().Wait(() =>
                        {
                            _isMakingDecision = false;
                            TryStartThinkLoop();
                        });
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Battle AI: Undefined situation, think loop returned no options to choose from.");
                        _isMakingDecision = false;
                        TryStartThinkLoop();
                    }
                });
        }

        private void Inactivate()
        {
            _isActive = false;
            // If the aborted Think calls back, its retry fails IsReadyToThink because _isActive is
            // already false.
            AbortAll();
        }

        private void HandleAiModeChanged(OnBattleAiModeChangedPayload payload)
        {
            TryStartThinkLoop();
        }

        private void TryLogDecision(IAiOption<IDecisionInput> option)
        {
            // Only options that implement IAiDebuggableOption are logged, under their Name.
            if (option is IAiDebuggableOption debuggableOption)
            {
                AiDebugLogger.LogExecution(option, debuggableOption.Name);
            }
        }
    }
}
