/*
 * Answers commander skill selections on the server by running a utility reasoner over the offered
 * skills and executing the option it picks. A CommanderSkillSelectionCommand response on the
 * command stream builds a LevelUpContext and starts one decision. _isMakingDecision blocks a
 * second decision until the first ends, so selections that arrive in the meantime are dropped.
 * Game over and the start of a scene load abort a running decision, and game over also stops all
 * later ones.
 */
using System;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Networking;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Debug;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class CommanderLevelUpAi : IInitializable, IDisposable
    {
        private readonly BindingLocation _location;

        private readonly IAiReasoner<LevelUpContext> _reasoner;
        private readonly ICommonAdventureFacade _adventureFacade;
        private readonly ISceneLoader _sceneLoader;

        /// <summary>
        /// Set before Think and cleared on each handled completion; when an option runs, it is
        /// cleared only after execution finishes. While it is true, new selections are ignored.
        /// </summary>
        private bool _isMakingDecision = false;
        /// <summary>
        /// Never cleared in this class once set, so no decisions follow game over.
        /// </summary>
        private bool _isGameOver = false;

        [Inject]
        public CommanderLevelUpAi(
            [Inject] BindingLocation location,
            [Inject(Id = "ai_commander_level_up_reasoner")] IAiReasoner<LevelUpContext> reasoner,
            [Inject] ICommonAdventureFacade adventureFacade,
            [Inject] ISceneLoader sceneLoader)
        {
            _location = location;
            _reasoner = reasoner;
            _adventureFacade = adventureFacade;
            _sceneLoader = sceneLoader;
        }

        public void Initialize()
        {
            _adventureFacade.Commands.OnCommand += HandleCommandExecuted;
            _adventureFacade.Commands.OnGameOver += HandleGameOver;
            _sceneLoader.OnSceneLoadStarted += HandleSceneLoadStarted;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnCommand -= HandleCommandExecuted;
            _adventureFacade.Commands.OnGameOver -= HandleGameOver;
            _sceneLoader.OnSceneLoadStarted -= HandleSceneLoadStarted;
        }

        private bool IsReadyToThink()
        {
            // Clients never decide; only the Server binding location runs this logic.
            return _location == BindingLocation.Server &&    // no client ai needed
                   !_isMakingDecision &&
                   !_isGameOver;
        }

        private void TryMakeDecision(LevelUpContext context)
        {
            if (!IsReadyToThink())
            {
                return;
            }

            MakeDecision(context);
        }

        private void MakeDecision(LevelUpContext context)
        {
            _isMakingDecision = true;

            // Think completes asynchronously, so the callback checks _isGameOver again because
            // game over may arrive while the reasoner is still running.
            _reasoner.Think(context)
                .Wait(payload =>
                {
                    if (_isGameOver)
                    {
                        _isMakingDecision = false;
                        return;
                    }

                    // The property pattern does not match a null payload, so a null payload falls
                    // through to the option check.
                    if (payload is { Aborted: true })
                    {
                        _isMakingDecision = false;
                        return;
                    }

                    if (payload?.Option != null)
                    {
                        TryLogDecision(payload.Option);
                        // The flag stays set until execution completes, so a new selection cannot
                        // start while the chosen skill is still being applied.
                        payload.Option.Execute()
                            .Wait(() =>
                            {
                                _isMakingDecision = false;
                            });
                    }
                    else if (!_isGameOver)
                    {
                        // Clearing the flag here lets the next selection be tried after the
                        // reasoner returns no option.
                        UnityEngine.Debug.LogWarning("Undefined situation for production, think loop returned no options to choose from. " +
                                         "You can ignore this if you re-ran calculations from the options debugger");
                        _isMakingDecision = false;
                    }
                    else
                    {
                        UnityEngine.Debug.Log("Game over, stop think loop");
                    }
                });
        }

        private void TryLogDecision(IAiOption<IDecisionInput> option)
        {
            if (option is IAiDebuggableOption debuggableOption)
            {
                AiDebugLogger.LogExecution(option, debuggableOption.Name);
            }
        }

        /// <summary>
        /// Abort is sent only while a decision is running; this method does not reset
        /// _isMakingDecision itself.
        /// </summary>
        private void AbortAll()
        {
            if (_isMakingDecision)
            {
                _reasoner.Abort();
            }
        }

        private void HandleSceneLoadStarted()
        {
            AbortAll();
        }

        private void HandleGameOver()
        {
            // The flag is set before aborting, so a Think callback that still arrives sees game
            // over and executes nothing.
            _isGameOver = true;
            AbortAll();
        }

        /// <summary>
        /// Only skill selection responses start a decision; every other command response is
        /// ignored.
        /// </summary>
        private void HandleCommandExecuted(ICommandResponse r)
        {
            if (r is CommanderSkillSelectionCommand.Response response)
            { 
                HandleCommanderSkillSelectionStarted(response);
            }
        }
        
        private void HandleCommanderSkillSelectionStarted(CommanderSkillSelectionCommand.Response response)
        {
            if (!IsReadyToThink())
            {
                return;
            }
            
            // The context carries the commander's current state and the skill references offered
            // in the response.
            var commanderState = _adventureFacade.Commanders.Get(response.CommanderId);
            
            TryMakeDecision(new LevelUpContext
            {
                Commander = commanderState,
                SkillReferences = response.SkillsToChooseFrom
            });
        }
    }
}
