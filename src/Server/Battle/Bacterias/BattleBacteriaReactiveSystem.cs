/*
 * Keeps the battle's bacteria graph in step with the server commands that have run. After each
 * command response it flags a rebuild or reports removed bacterias, turns the response into
 * bacteria battle events sent to every node, and then drains the shared change set into server
 * requests until no rebuild flag or pending change is left. The facade's setup event triggers the
 * first build, and everything is cleared once a battle result or finalize response has been
 * handled.
 */
using Zenject;
using Fennelia.Collections;
using Fennelia.Networking;
using SongsOfConquest.Common.Entities.Battle;
using Fennelia.Networking.Commands;
using SongsOfConquest.Server.ServerSystem;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Server.Bacterias;
using System;
using UnityEngine.Pool;

namespace SongsOfConquest.Server.Battle.Bacterias
{
    public class BattleBacteriaReactiveSystem : AbstractReactiveSystem, IInitializable, IDisposable
    {
        /// <summary>
        /// The bacteria system holds the node list and the change set, the facade supplies troop
        /// lookups and the setup event, and the command processor runs the requests produced from
        /// the change set.
        /// </summary>
        private IBacteriaSystem                 _bacteriaSystem;
        private IServerBattleFacade             _battleFacade;
        private IServerCommandProcessor         _commandProcessor;
        private IBacteriaManager                _bacteriaManager;

        [Inject]
        public BattleBacteriaReactiveSystem(
                IBacteriaSystem                 bacteriaSystem,
                IServerBattleFacade             battleFacade,
                IServerCommandProcessor         commandProcessor,
                IBacteriaManager                bacteriaManager
            )
        {
            _bacteriaSystem = bacteriaSystem;
            _battleFacade = battleFacade;
            _commandProcessor = commandProcessor;
            _bacteriaManager = bacteriaManager;
        }

        /// <summary>
        /// Zenject calls this through IInitializable after construction; from then on every OnSetup
        /// raised by the facade runs Setup.
        /// </summary>
        public void Initialize()
        {
            _battleFacade.OnSetup += Setup;
        }

        /// <summary>
        /// Removes the same handler, so the facade stops calling into this instance once the
        /// container disposes it.
        /// </summary>
        public void Dispose()
        {
            _battleFacade.OnSetup -= Setup;
        }

        /// <summary>
        /// The explicit rebuild flag makes the loop in RebuildAndProcess build the first graph even
        /// when no command has flagged it.
        /// </summary>
        public void Setup()
        {
            _bacteriaSystem.SetupSystem();
            _bacteriaSystem.FlagToRebuild();
            RebuildAndProcess();
        }

        /// <summary>
        ///     We want to clear and empty EVERYTHING out of the system
        /// </summary>
        private void ClearSystem()
        {
            _bacteriaSystem.Clear();
            _bacteriaSystem.ChangeSet.Clear();
            _bacteriaManager.ClearCachedBacterias();
        }

        /// <summary>
        ///     We will do the system rebuild after the execution of a request 
        /// </summary>
        public override void HandleResponseExecuted(ICommandResponse response)
        {
            // These responses only flag the graph. The rebuild itself happens in RebuildAndProcess
            // below, after this response's events have reached the current nodes.
            switch(response)
            {
                case CreateBattleMapEntityCommand.Response  _:
                case DestroyBattleMapEntityCommand.Response _:
                case CreateBattleTroopCommand.Response      _:
                case AddBattleBacteriaCommand.Response      _:
                {
                    _bacteriaSystem.FlagToRebuild();
                    break;
                }

                // Each removed bacteria is reported to the system by its reference; a response
                // with zero entries does nothing.
                case RemoveBattleBacteriaCommand.Response   response_remove_bacteria:
                {
                    //We assume that removal of bacteria so those bacterias are marked for deletion
                    for(int i = 0; i < response_remove_bacteria.Entries.Length; i++ )
                    {
                        var reference = response_remove_bacteria.Entries[i];

                        _bacteriaSystem.HandleRemovedBacteria(reference.BacteriaReference);
                    }

                    break;
                }
            }

            //Process and sort all of the events that occured in the response
            ProcessBacteriaEvents(response);

            RebuildAndProcess();

            // Clearing comes last, so the BattleEnd event for a battle result, and the changes it
            // causes, are processed before the system is emptied.
            if (response is BattleResultCommand.Response || response is FinalizeBattleCommand.Response)
            {
                ClearSystem();
            }
        }

        /// <summary>
        /// Maps a response type to one or more bacteria events; a response of any other type sends
        /// nothing.
        /// </summary>
        private void ProcessBacteriaEvents(ICommandResponse r)
        {
            switch (r)
            {
                case InitiateBattleCommand.Response response:
                {
                    var type = BacteriaBattleEventType.BattleStart;

                    SendEvent(type, args: null);

                    break;
                }

                case DamageBattleMapEntityCommand.Response response:
                {
                    var type = BacteriaBattleEventType.BattleMapEntityDamaged;

                    var args = response;

                    SendEvent(type, args);

                    break;
                }

                // Sends two events in order. First is the ending troop's end event, using the wait
                // variant if it ended by waiting. Second is the new troop's start event, using the
                // wait variant when BattleQueueUtilities reports that the troop waited.
                case EndBattleTurnCommand.Response response:
                {
                    var endingTroop = _battleFacade.Troops.Get(response.StackThatEndedTurnId);
                    var newTroop = _battleFacade.Troops.Get(response.NewTurnTroopId);

                    var newEventType = response.EndedBecauseOfWait ? BacteriaBattleEventType.BattleTroopEndedBecauseOfWait : BacteriaBattleEventType.BattleTroopEndedTurn;

                    SendEvent(newEventType, endingTroop);

                    var startNewEventType = BattleQueueUtilities.DidTroopWait(_battleFacade, newTroop.Id) ? BacteriaBattleEventType.BattleTroopStartedTurnBecauseOfWait : BacteriaBattleEventType.BattleTroopStartedTurn;

                    SendEvent(startNewEventType, newTroop);

                    break;
                }

                case BattleResultCommand.Response response:
                {
                    var type = BacteriaBattleEventType.BattleEnd;

                    SendEvent(type, null);
                    break;
                }

                case NewBattleRoundCommand.Response _:
                {
                    var type = BacteriaBattleEventType.BattleRound;

                    SendEvent(type, null);
                    break;
                }
                 
                // The whole response goes out as the attacker's event, then only its Damage as the
                // target's event.
                case PerformBattleTroopAttackCommand.Response response:
                {
                    SendEvent(BacteriaBattleEventType.BattleTroopDidAttack, response);
                    SendEvent(BacteriaBattleEventType.BattleTroopWasAttacked, response.Damage);
                    break;
                }

                case PerformBattleMapEntityAttackCommand.Response response:
                {
                    SendEvent(BacteriaBattleEventType.BattleTroopDidAttackMapEntity, response);
                    break;
                }

                // When SizeAfter is zero or below, a kill event follows, carrying the troop state
                // found by the damage's StateId.
                case DamageBattleTroopCommand.Response response:
                {
                    SendEvent(BacteriaBattleEventType.BattleTroopWasDamaged, response.Damage);
                    if (response.Damage.SizeAfter <= 0)
                    {
                        SendEvent(BacteriaBattleEventType.BattleTroopWasKilled, _battleFacade.Troops.Get(response.Damage.StateId));
                    }
                    
                    break;
                }

                case MoveBattleTroopCommand.Response   response:
                {
                    SendEvent(BacteriaBattleEventType.BattleTroopMoved, r);
                    break;
                }

                // Each entry is wrapped in its own one-entry response and followed by a rebuild
                // and flush, so nodes see one teleport at a time. An empty Entries array sends
                // nothing.
                case TeleportBattleTroopCommand.Response response:
                {
                    foreach (var entry in response.Entries)
                    {
                        SendEvent(BacteriaBattleEventType.BattleTroopTeleported, new TeleportBattleTroopCommand.Response(new TeleportBattleTroopCommand.ResponseEntry[] { entry }));
                        RebuildAndProcess();
                    }

                    break;
                }

                case PushBattleTroopCommand.Response response:
                {
                    SendEvent(BacteriaBattleEventType.BattleTroopPushed, r);
                    break;
                }

                case TroopAbilityActivationBeginCommand.Response response:
                {
                    SendEvent(BacteriaBattleEventType.BattleTroopUsedAbility, r);
                    break;
                }

                case BurrowUpCommand.Response response:
                {
                    SendEvent(BacteriaBattleEventType.BattleTroopBurrowedUp, _battleFacade.Troops.Get(response.TroopId));
                    break;
                }

                case CastBattleSpellCommand.Response response:
                {
                    SendEvent(BacteriaBattleEventType.BattleSpellCast, r);
                    break;
                }

                case BullRushCommand.Response response:
                {
                    SendEvent(BacteriaBattleEventType.BattleTroopBullRushed, r);
                    break;
                }
            }
        }

        /// <summary>
        /// Every node gets the same change set, so the changes from all nodes pile up until the
        /// next ProcessAllChanges.
        /// </summary>
        private void SendEvent(BacteriaBattleEventType type, object args)
        {
            for (int i = 0; i < _bacteriaSystem.AllNodes.Count; i++)
            {
                var node = _bacteriaSystem.AllNodes[i];
                node.OnBacteriaBattleEvent(type, args, _bacteriaSystem.ChangeSet);
            }
        }

        /// <summary>
        /// Pending changes are flushed first. After each Rebuild the change set is drained until
        /// clean, and the outer loop runs again whenever the flag is still set.
        /// </summary>
        private void RebuildAndProcess()
        {
            //Anytime we process or rebuild we want to make sure all changes are handled first
            if (_bacteriaSystem.ChangeSet.IsDirty)
                ProcessAllChanges();

            while (_bacteriaSystem.IsFlaggedToRebuild)
            {
                _bacteriaSystem.Rebuild();

                while (_bacteriaSystem.ChangeSet.IsDirty)
                {
                    ProcessAllChanges();
                }
            }
        }

        /// <summary>
        /// The requests are taken and the change set is cleared before any request runs. Changes
        /// recorded while these requests run therefore stay pending for the next IsDirty check
        /// instead of being wiped.
        /// </summary>
        private void ProcessAllChanges()
        {
            var requestsList = _bacteriaSystem.ChangeSet.ConvertToRequests();

            _bacteriaSystem.ChangeSet.Clear();

            for (int i = 0; i < requestsList.Count; i++)
            {
                _commandProcessor.ProcessServerRequest(requestsList[i]);
            }
        }
    }
}
