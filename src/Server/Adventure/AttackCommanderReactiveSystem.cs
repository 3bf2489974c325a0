/*
 * Drives one commander-versus-commander battle at a time through a small state machine, fed by
 * attack, cancel, troop placement and replay responses. An attack records both commanders and
 * moves to BattleInitiated, where sides with an AI mode get computed troop placements. If both
 * sides are AI the battle resolves instantly; otherwise both teams are marked in battle and the
 * system waits for placement declarations. Once both sides have placements it sends the battle
 * initiation request, while a cancel reverses the round data and removes temporary commanders and
 * troops. Every terminal state returns to None, which resets both setups.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.ServerSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SongsOfConquest.Common.Ai;

namespace SongsOfConquest.Server.Adventure
{
    public class AttackCommanderReactiveSystem : AbstractReactiveSystem, IAttackCommanderReactiveSystem
    {
        /// <summary>
        /// StartBattle, InstantBattle and CancelBattle are transient: their enter handlers issue
        /// requests and move straight back to None.
        /// </summary>
        private enum State
        {
            None,
            BattleInitiated,
            StartBattle,
            CancelBattle,
            InstantBattle,
        }

        /// <summary>
        /// Per-side battle preparation. HasTroopPlacement records that SetTroopPlacement was
        /// called, and that flag, not a non-null TroopPlacement, decides when both sides are ready.
        /// </summary>
        private class AttackSetup
        {
            public int CommanderId;
            public bool WantsQuickBattle;
            public BattleTroopPlacementDefinition[] TroopPlacement;
            public bool HasTroopPlacement;
            public bool IsReplay;
            /// <summary>
            /// Defaults to an empty array; only the attacker's actions are ever passed to the
            /// battle requests.
            /// </summary>
            public PostBattleAction[] PostBattleActions = new PostBattleAction[0];

            public void SetTroopPlacement(BattleTroopPlacementDefinition[] troopPlacement)
            {
                TroopPlacement = troopPlacement;
                HasTroopPlacement = true;
            }
        }

        private IServerAdventureFacade _adventureFacade;
        private IServerCommandProcessor _commandProcessor;
        private IWielderLookup _wielderLookup;
        private readonly IObjectSerializer _objectSerializer;
        private readonly IMapEntityManifestRetriever _manifestRetriever;
        private readonly IFactionLookup _factionLookup;

        /// <summary>
        /// Raised when a battle must wait for at least one side without an AI mode to declare
        /// placement; HumanTroopPlacementCompleted closes that wait when BattleInitiated is left.
        /// </summary>
        public Action WaitingForHumanTroopPlacement { get; set; }
        public Action HumanTroopPlacementCompleted { get; set; }

        private AttackSetup _attackerSetup = new AttackSetup();
        private AttackSetup _defenderSetup = new AttackSetup();
        private MapFormat _battleMap;
        private StateMachine<State> _stateMachine = new StateMachine<State>("UnknownGraph", doReentry: false);
        /// <summary>
        /// Set only when the wait event was raised, so HumanTroopPlacementCompleted fires once and
        /// only after a matching WaitingForHumanTroopPlacement.
        /// </summary>
        private bool _didWaitForHumanTroopPlacement;

        public AttackCommanderReactiveSystem(IServerAdventureFacade adventureFacade, IServerCommandProcessor commandProcessor, IWielderLookup wielderLookup, IObjectSerializer objectSerializer, IMapEntityManifestRetriever manifestRetriever, IFactionLookup factionLookup)
        {
            _adventureFacade = adventureFacade;
            _commandProcessor = commandProcessor;
            _wielderLookup = wielderLookup;
            _objectSerializer = objectSerializer;
            _manifestRetriever = manifestRetriever;
            _factionLookup = factionLookup;
            _stateMachine.RegisterState(
                State.None,
                HandleNoneEnter);
            _stateMachine.RegisterState(
                State.BattleInitiated,
                HandleBattleInitiatedEnter,
                onExit: HandleBattleInitiatedExit);
            _stateMachine.RegisterState(
                State.StartBattle,
                HandleStartBattleEnter);
            _stateMachine.RegisterState(
                State.CancelBattle,
                HandleCancelBattleEnter);
            _stateMachine.RegisterState(
                State.InstantBattle,
                HandleInstantBattleEnter);

            // Entering None at construction also gives both setups fresh instances.
            _stateMachine.ChangeState(State.None);
        }

        public override void HandleResponseExecuted(ICommandResponse r)
        {
            switch (r)
            {
                case AttackCommanderCommand.Response attackCommanderResponse:
                    HandleAttackStarted(attackCommanderResponse);
                    break;
                case CancelAttackCommand.Response cancelAttackResponse:
                    HandleAttackCancelled(cancelAttackResponse);
                    break;
                case DeclareTroopPlacementCommand.Response declareTroopPlacement:
                    HandleTroopPlacementDeclaration(declareTroopPlacement);
                    break;
                case ReplayQuickBattleInManualCommand.Response replayResponse:
                    HandleAttackReplay(replayResponse);
                    break;
            }
        }

        private void HandleAttackCancelled(CancelAttackCommand.Response cancelAttackResponse)
        {
            // Only the recorded attacker may cancel; a cancel from any other commander is logged
            // and ignored. The current state is not checked here.
            if (_attackerSetup.CommanderId == cancelAttackResponse.AttackingCommanderId)
            {
                _stateMachine.ChangeState(State.CancelBattle);
            }
            else
            {
                Debug.LogError($"Someone other than the attacker tried to cancel a fight! This is not allowed! CommanderId:{cancelAttackResponse.AttackingCommanderId}");
            }
        }

        private void HandleAttackReplay(ReplayQuickBattleInManualCommand.Response replayResponse)
        {
            if (_stateMachine.CurrentStateType != State.None)
            {
                Debug.LogError("Replaying a quick battle in manual battle, but AttackCommanderReactiveSystem is not in a clean state. Problems might arise.");
            }
            // Both setups are rebuilt from the replay data, so placement is already complete.
            // BattleInitiated, with its round data update and wait events, is skipped.
            _attackerSetup = new AttackSetup();
            _attackerSetup.CommanderId = replayResponse.AttackingCommanderId;
            _attackerSetup.SetTroopPlacement(replayResponse.AttackerPlacements);
            _attackerSetup.PostBattleActions = replayResponse.AttackerPostBattleActions;
            // Replays always run as manual battles, because StartBattle asks for a quick battle
            // only when both sides want one.
            _attackerSetup.WantsQuickBattle = false;
            _attackerSetup.IsReplay = true;

            _defenderSetup = new AttackSetup();
            _defenderSetup.CommanderId = replayResponse.DefendingCommanderId;
            _defenderSetup.SetTroopPlacement(replayResponse.DefenderPlacements);
            _defenderSetup.WantsQuickBattle = false;
            _defenderSetup.IsReplay = true;

            _battleMap = replayResponse.Map;

            _stateMachine.ChangeState(State.StartBattle);
        }

        private void HandleAttackStarted(AttackCommanderCommand.Response attackCommanderResponse)
        {
            // Only one battle may run. A second attack while the battlefield is occupied is logged
            // and dropped without touching the current setups.
            if(_adventureFacade.Teams.IsBattlefieldOccupied())
            {
                Debug.LogError($"Another battle is already in progress! Cannot start a new one! Culprits -> Attacking Commander:{attackCommanderResponse.AttackingCommanderId}. Defending Commander:{attackCommanderResponse.DefendingCommanderId}");
                return;
            }

            _attackerSetup = new AttackSetup();
            _defenderSetup = new AttackSetup();

            _attackerSetup.CommanderId = attackCommanderResponse.AttackingCommanderId;
            // Only the attacker's post-battle actions are kept; the defender's setup keeps its
            // empty default.
            _attackerSetup.PostBattleActions = attackCommanderResponse.AttackerPostBattleActions;
            _defenderSetup.CommanderId = attackCommanderResponse.DefendingCommanderId;

            _battleMap = attackCommanderResponse.Map;

            _stateMachine.ChangeState(State.BattleInitiated);
        }

        private void HandleNoneEnter()
        {
            _attackerSetup = new AttackSetup();
            _defenderSetup = new AttackSetup();
        }

        private void HandleBattleInitiatedEnter()
        {
            // Resolves commander to owning team to read its AI mode; a side with AiMode.None gets
            // no placement here and must declare one.
            var attackerTeam = _adventureFacade.Teams.Get(_adventureFacade.Commanders.Get(_attackerSetup.CommanderId).TeamId);
            if (attackerTeam.AiMode != AiMode.None)
            {
                var attackerTroops = _adventureFacade.GetAllBattlingTroopsForCommander(_attackerSetup.CommanderId);

                // The boolean is true for the attacker side and false for the defender below, and
                // the faction's ballista troop is passed to the calculator.
                _attackerSetup.SetTroopPlacement(BattleTroopPlacementCalculator
                    .GetCalculatedTroopPlacements(_objectSerializer, _manifestRetriever, attackerTroops, _battleMap, true, _factionLookup.GetBallistaTroopForFaction(attackerTeam.FactionIndex)));
                // An AI side wants a quick battle only when its team has no client attached.
                _attackerSetup.WantsQuickBattle = GetAiWantsQuickBattle(attackerTeam);
            }

            var defenderTeam = _adventureFacade.Teams.Get(_adventureFacade.Commanders.Get(_defenderSetup.CommanderId).TeamId);
            if (defenderTeam.AiMode != AiMode.None)
            {
                var defenderTroops = _adventureFacade.GetAllBattlingTroopsForCommander(_defenderSetup.CommanderId);

                _defenderSetup.SetTroopPlacement(BattleTroopPlacementCalculator
                    .GetCalculatedTroopPlacements(_objectSerializer, _manifestRetriever, defenderTroops, _battleMap, false, _factionLookup.GetBallistaTroopForFaction(defenderTeam.FactionIndex)));
                _defenderSetup.WantsQuickBattle = GetAiWantsQuickBattle(defenderTeam);
            }

            // Cleared before the possible instant transition, so leaving BattleInitiated for
            // InstantBattle does not raise HumanTroopPlacementCompleted.
            _didWaitForHumanTroopPlacement = false;
            if (_attackerSetup.HasTroopPlacement && _defenderSetup.HasTroopPlacement)
            {
                // Both sides already have computed placements, so there is no waiting and
                // InstantBattleCommand resolves the fight.
                _stateMachine.ChangeState(State.InstantBattle);
            }
            else
            {
                // Marks both teams not ready and in battle. The state stays BattleInitiated until
                // DeclareTroopPlacement responses supply the missing placements.
                var roundDataMapping = new[] {
                    new UpdateRoundDataMapping()
                    {
                        TeamId = attackerTeam.Id,
                        RoundDataAction = UpdateRoundDataAction.SetTeamAsNotReady
                    },
                    new UpdateRoundDataMapping()
                    {
                        TeamId = defenderTeam.Id,
                        RoundDataAction = UpdateRoundDataAction.SetTeamAsNotReady
                    },
                    new UpdateRoundDataMapping()
                    {
                        TeamId = attackerTeam.Id,
                        RoundDataAction = UpdateRoundDataAction.MarkTeamInBattle
                    },
                    new UpdateRoundDataMapping()
                    {
                        TeamId = defenderTeam.Id,
                        RoundDataAction = UpdateRoundDataAction.MarkTeamInBattle
                    },
                };

                _commandProcessor.ProcessServerRequest(new UpdateRoundDataCommand.Request(roundDataMapping, true));
                _didWaitForHumanTroopPlacement = true;
                WaitingForHumanTroopPlacement?.SafeInvoke();
            }
        }

        /// <summary>
        /// Quick battle is wanted exactly when no client is attached to the team.
        /// </summary>
        private bool GetAiWantsQuickBattle(ITeamState teamState)
        {
            return !_adventureFacade.Teams.HasClient(teamState.Id);
        }

        /// <summary>
        /// Runs on any exit from BattleInitiated, whether to StartBattle or to CancelBattle, and
        /// closes the wait opened on entry.
        /// </summary>
        private void HandleBattleInitiatedExit()
        {
            if (_didWaitForHumanTroopPlacement)
            {
                _didWaitForHumanTroopPlacement = false;
                HumanTroopPlacementCompleted?.SafeInvoke();
            }
        }

        private void HandleStartBattleEnter()
        {
            // Quick battle and replay are each requested only if both sides set them. For example,
            // an AI attacker wanting a quick battle against a side that declared a manual battle
            // gives a manual battle.
            _commandProcessor.ProcessServerRequest(new InitiateBattleCommand.Request(
                _adventureFacade,
                _attackerSetup.CommanderId,
                _defenderSetup.CommanderId,
                _attackerSetup.WantsQuickBattle && _defenderSetup.WantsQuickBattle,
                _attackerSetup.IsReplay && _defenderSetup.IsReplay,
                _battleMap,
                _attackerSetup.TroopPlacement,
                _defenderSetup.TroopPlacement,
                _attackerSetup.PostBattleActions));

            // Returning to None resets both setups, so the next attack starts from fresh ones.
            _stateMachine.ChangeState(State.None);
        }

        private void HandleInstantBattleEnter()
        {
            // Instant resolution passes only the two commanders and the attacker's post-battle
            // actions; the computed placements are not sent.
            _commandProcessor.ProcessServerRequest(new InstantBattleCommand.Request(
                _attackerSetup.CommanderId,
                _defenderSetup.CommanderId,
                postBattleActions: _attackerSetup.PostBattleActions));

            _stateMachine.ChangeState(State.None);
        }

        private void HandleCancelBattleEnter()
        {
            // Reverses the MarkTeamInBattle done in BattleInitiated for both teams.
            var attacker = _adventureFacade.Commanders.Get(_attackerSetup.CommanderId);
            var defender = _adventureFacade.Commanders.Get(_defenderSetup.CommanderId);
            var roundDataMapping = new List<UpdateRoundDataMapping>();

            roundDataMapping.Add(new UpdateRoundDataMapping()
            {
                TeamId = attacker.TeamId,
                RoundDataAction = UpdateRoundDataAction.MarkTeamAsNotInBattle
            });
            roundDataMapping.Add(new UpdateRoundDataMapping()
            {
                TeamId = defender.TeamId,
                RoundDataAction = UpdateRoundDataAction.MarkTeamAsNotInBattle
            });

            _commandProcessor.ProcessServerRequest(new UpdateRoundDataCommand.Request(roundDataMapping.ToArray(), false));

            HandleCancelForCommander(_attackerSetup.CommanderId);
            HandleCancelForCommander(_defenderSetup.CommanderId);

            // Removes every troop whose parent type is Garrison, not only those tied to these two
            // commanders. ToList takes a snapshot so the loop does not enumerate the live
            // collection while removal requests run.
            foreach(var placedBallista in _adventureFacade.Troops.All.Where(t => t.ParentType == TroopParentType.Garrison).ToList())
            {
                _commandProcessor.ProcessServerRequest(new RemoveTroopCommand.Request(placedBallista.Id));
            }

            _stateMachine.ChangeState(State.None);
        }

        private void HandleTroopPlacementDeclaration(DeclareTroopPlacementCommand.Response declareTroopPlacement)
        {
            // Declarations are accepted only while waiting in BattleInitiated and only for one of
            // the two participating commanders; anything else throws.
            if (_stateMachine.CurrentStateType != State.BattleInitiated)
            {
                throw new InvalidOperationException("Tried to declare troop placement when a fight wasn't initiated");
            }
            else if (declareTroopPlacement.CommanderId != _attackerSetup.CommanderId && declareTroopPlacement.CommanderId != _defenderSetup.CommanderId)
            {
                throw new InvalidOperationException("Tried to declare troop placement with a commander that wasn't participating in the fight!");
            }

            // The two checks use the commander id alone, so a declaration can also overwrite a
            // side's computed AI placement.
            if (_attackerSetup.CommanderId == declareTroopPlacement.CommanderId)
            {
                _attackerSetup.SetTroopPlacement(declareTroopPlacement.TroopPlacements);
                _attackerSetup.WantsQuickBattle = declareTroopPlacement.WantsQuickBattle;
            }

            if (_defenderSetup.CommanderId == declareTroopPlacement.CommanderId)
            {
                _defenderSetup.SetTroopPlacement(declareTroopPlacement.TroopPlacements);
                _defenderSetup.WantsQuickBattle = declareTroopPlacement.WantsQuickBattle;
            }

            // The last missing placement triggers StartBattle, and leaving BattleInitiated then
            // raises HumanTroopPlacementCompleted.
            if(_attackerSetup.HasTroopPlacement && _defenderSetup.HasTroopPlacement)
            {
                _stateMachine.ChangeState(State.StartBattle);
            }
        }
        /// <summary>
        /// After a cancel, removes a commander only when its wielder is used as a fake or as a map
        /// entity. Fake ones lose their troops first, and other usage types are kept.
        /// </summary>
        private void HandleCancelForCommander(int commanderId)
        {
            var attacker = _adventureFacade.Commanders.Get(commanderId);
            var wielder = _wielderLookup.Get(attacker.Reference);

            CommanderUsageType commanderUsageType = wielder.Usage;
            if (commanderUsageType == CommanderUsageType.AsFake || commanderUsageType == CommanderUsageType.AsMapEntity)
            {
                if (commanderUsageType == CommanderUsageType.AsFake)
                {
                    // ToArray takes a snapshot of the commander's troops before the removal
                    // requests run.
                    foreach (var troopState in _adventureFacade.Troops.GetForCommander(commanderId).ToArray())
                    {
                        _commandProcessor.ProcessServerRequest(new RemoveTroopCommand.Request(troopState.Id));
                    }
                }

                _commandProcessor.ProcessServerRequest(new RemoveCommanderCommand.Request(commanderId, true, true));
            }
        }

    }
}
