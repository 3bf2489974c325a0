/*
 * Turns executed command responses into end-of-game server requests, but only in adventure mode.
 * Each response is first handed, together with a shared request queue, to the lose and win
 * condition evaluators. It is then checked here for a team kill or a completed win condition.
 * Everything in the queue, whatever added it, is then processed in first-in first-out order. A
 * game-over request queued before the per-team lose requests therefore reaches the command
 * processor first.
 */
using Fennelia.Cartography;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.ServerSystem;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Server.Adventure
{
    public class AdventureGameOverReactiveSystem : AbstractReactiveSystem
    {
        private IServerAdventureFacade _adventureFacade;
        private IServerCommandProcessor _commandProcessor;
        private ILocalizationHandler _localizationHandler;
        private ILoseConditionEvaluator _loseConditionEvaluator;
        private IWinConditionEvaluator _winConditionEvaluator;
        private IPlatformNameManager _platformNameManager;
        /// <summary>
        /// Shared by the evaluators and CheckGameOver, and emptied at the end of every
        /// CheckGameOver call, so requests added during one response are not left for the next.
        /// </summary>
        private Queue<ICommandRequest> _requestQueue = new Queue<ICommandRequest>();

        public AdventureGameOverReactiveSystem(
            IServerAdventureFacade adventureFacade, 
            IServerCommandProcessor commandProcessor,
            ILocalizationHandler localizationHandler,
            ILoseConditionEvaluator loseConditionEvaluator,
            IWinConditionEvaluator winConditionEvaluator,
            IPlatformNameManager platformNameManager)
        {
            // Only the facade and the command processor are null-checked; the other dependencies
            // are stored as given.
            _adventureFacade = adventureFacade ?? throw new ArgumentNullException(nameof(adventureFacade));
            _commandProcessor = commandProcessor ?? throw new ArgumentNullException(nameof(commandProcessor));
            _localizationHandler = localizationHandler;
            _loseConditionEvaluator = loseConditionEvaluator;
            _winConditionEvaluator = winConditionEvaluator;
            _platformNameManager = platformNameManager;
        }

        public override void HandleResponseExecuted(ICommandResponse r)
        {
            // Outside adventure mode nothing is evaluated and the queue is not drained.
            if (_adventureFacade.GameMode == GameMode.Adventure)
            {
                _loseConditionEvaluator.Evaluate(_requestQueue, r);
                _winConditionEvaluator.Evaluate(_requestQueue, r);
                CheckGameOver(r);
            }
        }

        private void CheckGameOver(ICommandResponse r)
        {
            switch (r)
            {
                case KillTeamCommand.Response killTeamResponse:
                    // The game ends once no team is both alive and has a client. For example, if
                    // the only team with a client is killed and only teams without clients remain
                    // alive, Any finds no match and game over is queued.
                    if (!_adventureFacade.Teams.All.Any(team => team.IsAlive && _adventureFacade.Teams.HasClient(team.Id)))
                    {
                        _requestQueue.Enqueue(new AdventureGameOverCommand.Request());
                    }
                    break;
                case WinConditionCompletedCommand.Response winSequenceTriggeredResponse:
                    // Game over is queued ahead of the lose requests below, so it is processed
                    // first.
                    _requestQueue.Enqueue(new AdventureGameOverCommand.Request());

                    // Every alive partnership except the winner loses. This query is lazy and is
                    // only enumerated by the foreach below.
                    var losingpartnerships = _adventureFacade.Teams.GetAlivePartnerships().Where(p => p.Id != winSequenceTriggeredResponse.WinningPartnershipId);
                    var winningPartnership = _adventureFacade.Teams.GetPartnershipByPartnershipId(winSequenceTriggeredResponse.WinningPartnershipId);

                    // Joins the names of all teams in the winning partnership with commas, so two
                    // teams give "A, B".
                    var winningPlayerName = string.Join(", ", winningPartnership.TeamsInPartnership.Select(t => _platformNameManager.GetName(_adventureFacade.Teams.Get(t))));

                    foreach (var losingpartnership in losingpartnerships)
                    {
                        string loseReasonText = string.Empty;
                        switch (winSequenceTriggeredResponse.Condition)
                        {
                            case AdventureWinCondition.FindTheEntity:
                                // Takes the first objective carrying IPickupAndWinComponent; if
                                // none has it, the name stays an empty string. The variable holds
                                // the localized text, not a key.
                                var allAdventureModeObjectives = _adventureFacade.MapEntities.GetAllWithinCategory(MapEntityCategory.Objective);
                                var autoWinObjectiveNameKey = string.Empty;
                                foreach (var objective in allAdventureModeObjectives)
                                {
                                    if (objective.HasComponent<IPickupAndWinComponent>())
                                    {
                                        autoWinObjectiveNameKey = _localizationHandler.GetText(objective.NameKey);
                                        break;
                                    }
                                }
                                // The localization key ends with the win condition's enum name, so
                                // the text is chosen per condition under OpponentWon.
                                loseReasonText = _localizationHandler.GetText($"GameModes/LoseConditionFulfilled/OpponentWon/{winSequenceTriggeredResponse.Condition}", new { winningPlayerName, autoWinObjectiveNameKey });
                                break;
                            default:
                                loseReasonText = _localizationHandler.GetText($"GameModes/LoseConditionFulfilled/OpponentWon/{winSequenceTriggeredResponse.Condition}", new { winningPlayerName });

                                break;
                        }
                        foreach (var teamInLosingpartnership in losingpartnership.TeamsInPartnership)
                        {
                            // Every team of a losing partnership gets the same text, and always
                            // LoseConditionType.CommanderCantDie, whatever the win condition was.
                            _requestQueue.Enqueue(new LoseConditionFulfilledCommand.Request(teamInLosingpartnership, LoseConditionType.CommanderCantDie, loseReasonText));
                        }
                    }
                    break;
            }

            // Drains the requests queued in this call and by the evaluators, one at a time in
            // queue order.
            while (_requestQueue.Count > 0)
            {
                _commandProcessor.ProcessServerRequest(_requestQueue.Dequeue());
            }
        }
    }
}
