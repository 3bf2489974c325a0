/*
 * Assigns an AI role to each commander of a living AI team whose role is still None. It re-checks
 * on setup, state sync, AI mode change, each new turn and whenever a commander is added. Every
 * trigger passes the same eligibility test (AI player, alive, game not over) before SelectNewRole
 * looks at the team's other commanders and sends an AiSetWielderRoleCommand request with the
 * chosen role. Initialize must run before any event is handled, and Dispose detaches the same six
 * handlers. The game-over flag is the only state kept between calls.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure.Commands;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Events;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.Gamestate.Facade;
using Zenject;
using UnityEngine;
using Unity.Mathematics;
using SongsOfConquest.Regions;
using System.Linq;

namespace SongsOfConquest.Common.Ai.Adventure
{
    /// <summary>
    /// This class evaluates the best role for a Wielder when they are created.
    /// 
    /// This makes it so that the AI always has one MainCommander, and at most one mule partner
    /// in the same region as the MainCommander; all other commanders become warriors.
    /// </summary>
    public class AiCommanderRoleEvaluator : IDisposable, IInitializable
    {
        [Inject]
        private readonly IServerAdventureFacade _adventureFacade;

        [Inject]
        private readonly AdventureDecisionInput _decisionInput;

        [Inject]
        private readonly ICommandProcessor _commandProcessor;

        /// <summary>
        /// Set by HandleGameOver and never cleared here, so once the game ends no team is evaluated
        /// again for the life of this instance.
        /// </summary>
        private bool _isGameOver = false;

        /// <summary>
        /// Subscribes the handlers that are the only entry points into role evaluation; nothing is
        /// evaluated before this runs.
        /// </summary>
        public void Initialize()
        {
            _adventureFacade.Commands.OnAiModeChanged += HandleAiModeChanged;
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
            _adventureFacade.Commands.OnGameOver += HandleGameOver;
            _adventureFacade.Commands.OnCommanderAdded += HandleCommanderAdded;
            _adventureFacade.Commands.OnSyncAdventureStateComplete += HandleSyncAdventureStateComplete;
            _adventureFacade.OnSetup += HandleSetup;
        }

        /// <summary>
        /// Detaches exactly the handlers added in Initialize, so a disposed evaluator sends no
        /// further role requests.
        /// </summary>
        public void Dispose()
        {
            _adventureFacade.Commands.OnAiModeChanged -= HandleAiModeChanged;
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
            _adventureFacade.Commands.OnGameOver -= HandleGameOver;
            _adventureFacade.Commands.OnCommanderAdded -= HandleCommanderAdded;
            _adventureFacade.Commands.OnSyncAdventureStateComplete -= HandleSyncAdventureStateComplete;
            _adventureFacade.OnSetup -= HandleSetup;
        }

        private void HandleAiModeChanged(OnAiModeChangedPayload payload)
        {
            var team = _adventureFacade.Teams.Get(payload.TeamId);
            MaybeEvaluateForTeam(team);
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            foreach (var teamdata in payload.NewTurn.Teams)
            {
                var team = _adventureFacade.Teams.Get(teamdata.TeamId);
                MaybeEvaluateForTeam(team);
            }
        }

        private void HandleGameOver()
        {
            _isGameOver = true;
        }

        private void HandleCommanderAdded(ICommanderState commander)
        {
            // Unlike the team-wide handlers, this one considers only the added commander, and only
            // if its role is still None.
            var team = _adventureFacade.Teams.Get(commander.TeamId);
            // this is called every time a commander is added
            // like when a mule joins a wielder 
            if (EligibleForEvaluation(team) && ShouldChangeRole(commander))
            {
                SelectNewRole(commander);
            }
        }
        
        private void HandleSyncAdventureStateComplete(OnSyncAdventureStateCompletePayload _)
        {
            foreach (var team in _adventureFacade.Teams.All)
            {
                MaybeEvaluateForTeam(team);
            }
        }

        /// <summary>
        /// Only Default setups trigger evaluation; other setup reasons are ignored. The IsAiPlayer
        /// test here is repeated inside EligibleForEvaluation.
        /// </summary>
        private void HandleSetup(SetupReason reason)
        {
            if (reason == SetupReason.Default)
            {
                foreach (var team in _adventureFacade.Teams.All)
                {
                    if (team.IsAiPlayer())
                    {
                        MaybeEvaluateForTeam(team);
                    }
                }
            }
        }

        private void MaybeEvaluateForTeam(ITeamState team)
        {
            if (EligibleForEvaluation(team))
            {
                EvaluateCommanders(team);
            }
        }

        /// <summary>
        /// A team qualifies only while it is AI-controlled, alive and the game has not ended, so
        /// human teams never get role requests from here.
        /// </summary>
        private bool EligibleForEvaluation(ITeamState team)
        {
            return team.IsAiPlayer() && team.IsAlive && !_isGameOver;
        }

        /// <summary>
        /// Commanders that already hold a role are left alone, so a role is chosen here only while
        /// it reads None.
        /// </summary>
        private void EvaluateCommanders(ITeamState team)
        {
            var commanders = _adventureFacade.Commanders.GetForTeam(team.Id, false, false);
            foreach (var commander in commanders)
            {
                // like if a commander leaves a mule, in this case we should never have a 
                // main commander without that decision being reevaluated again
                if (ShouldChangeRole(commander))
                {
                    SelectNewRole(commander);
                }
            }
        }

        /// <summary>
        /// Any other commander holding MainCommander sets hasMainWielder, and any holding Mule sets
        /// hasMulePartner, whether or not it is alive. A living commander in the evaluated
        /// commander's region, or with a non-empty safe path to it, clears noWielderInRegion. If
        /// that commander is the MainCommander, inSameRegion is also set.
        /// </summary>
        private void SelectNewRole(ICommanderState evaluateCommander)
        {
            var commanders = _adventureFacade.Commanders.GetForTeam(evaluateCommander.TeamId, true, false);
            var hasMainWielder = false;
            var inSameRegion = false;
            var hasMulePartner = false;
            bool noWielderInRegion = true;
            AiRole role;
            // With one commander or none on the team, nothing is scanned, all flags keep their
            // defaults and the commander becomes MainCommander.
            if (commanders.Length > 1)
            {
                // The commander-based region lookup is tried first, and the position-based one
                // only if it yields null. If both fail, no region checks run and noWielderInRegion
                // stays true.
                var evaluateCommanderRegion = _decisionInput.Terrain.GetRegion(evaluateCommander, -1) ?? _decisionInput.Terrain.GetRegion(evaluateCommander.Position, -1);
                foreach (var commander in commanders)
                {
                    // The commander being evaluated is skipped, so it never counts as its own main
                    // wielder, mule partner or neighbour.
                    if (commander.Id != evaluateCommander.Id)
                    {
                        if (evaluateCommanderRegion != null)
                        {
                            if (commander.IsAlive)
                            {
                                var commanderIsInSameRegionAsEvaluateCommander = false;
                                var commanderRegion = _decisionInput.Terrain.GetRegion(commander, -1) ?? _decisionInput.Terrain.GetRegion(commander.Position, -1);
                                // Uses the same fallback as the evaluated commander; if the region
                                // still cannot be resolved, this commander does not count as
                                // sharing the region.
                                if (commanderRegion == null)
                                {
                                    commanderIsInSameRegionAsEvaluateCommander = false;
                                }
                                else if (evaluateCommanderRegion.Id == commanderRegion.Id)
                                {
                                    commanderIsInSameRegionAsEvaluateCommander = true;
                                }
                                else
                                {
                                    // Commanders in different regions still count as sharing one
                                    // when the nearest safe region path query between the two
                                    // regions returns any step.
                                    var nrp = _decisionInput.NearestSafeRegionPath.Get(commander, evaluateCommanderRegion, commanderRegion, commanderRegion.Tiles.First());
                                    commanderIsInSameRegionAsEvaluateCommander = nrp.Path.Any();
                                }

                                if (commanderIsInSameRegionAsEvaluateCommander)
                                {
                                    noWielderInRegion = false;
                                    if (commander.Ai.Role.SelectedRole == AiRole.MainCommander)
                                    {
                                        inSameRegion = true;
                                    }
                                }
                            }
                            else
                            {
                                UnityEngine.Debug.LogWarning($"Could not determine region for commander with Id: {evaluateCommander.Id}. The role evaluator base its decisions on the location of other commanders relative to the new commander. This might not lead to a well defined role decision");
                            }
                        }
                        // These role flags are checked for every other commander in the list,
                        // independent of region and of the IsAlive test above.
                        if (commander.Ai.Role.SelectedRole == AiRole.MainCommander)
                        {
                            hasMainWielder = true;
                        }
                        if (commander.Ai.Role.SelectedRole == AiRole.Mule)
                        {
                            hasMulePartner = true;
                        }
                    }
                }
            }

            role = AiRole.None;

            // Example: main in region A, a new commander in A, no mule yet. hasMainWielder is
            // true, noWielderInRegion false, inSameRegion true and hasMulePartner false, so it
            // becomes Mule. Once that role is set, a second newcomer in A finds the mule and
            // becomes Warrior.
            if (!hasMainWielder)
            {
                role = AiRole.MainCommander;
            }
            else if (noWielderInRegion)
            {
                // Also reached when the evaluated commander's region cannot be resolved, because
                // noWielderInRegion is never cleared then.
                role = AiRole.Warrior;
            }
            else if (!hasMulePartner && inSameRegion)
            {
                role = AiRole.Mule;
            }
            else
            {
                role = AiRole.Warrior;
            }

            // The role is requested through the command processor rather than set on the commander
            // directly.
            _commandProcessor.SendRequest(new AiSetWielderRoleCommand.Request(evaluateCommander.Id, role));
        }

        private bool ShouldChangeRole(ICommanderState commander)
        {
            // a role is selected when none is set (or None is set)
            return commander.Ai.Role.SelectedRole == AiRole.None;
        }
    }
}
