/*
 * Turns scripted per-commander behaviours from the AI data registry into options. For each
 * commander of the team it may add one seek-and-destroy option and one move-to-point option toward
 * a named waypoint. The seek-and-destroy option either attacks the target commander or conquers
 * the building that stores it. Whether each behaviour is on depends on its activate and deactivate
 * triggers, checked against the triggers recorded in the adventure AI state. A randomly picked
 * seek-and-destroy target is written to the commander's AI state so that later calls keep the same
 * target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class AiScriptedOptionProvider : IAiOptionProvider<ITeamState>, IKnowledgeSource
    {
        public bool IsEnabled { get; } = true;
        
        List<IAiOption<IDecisionInput>> _options = new List<IAiOption<IDecisionInput>>();
        
        IBlackboard Blackboard { get; set; }
        
        [Inject]
        IAiDataRegistry _dataRegistry;
        
        [Inject]
        IAiPool _aiPool;

        [Inject]
        IAdventureState _adventureState;
        
        [Inject]
        ICommonAdventureFacade _adventureFacade;

        [Inject]
        AdventureDecisionInput _decisionInput;

        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ITeamState team)
        { 
            // Options are built synchronously and handed back as an already completed result.
            return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(CreateOptions(team));
        }

        IEnumerable<IAiOption<IDecisionInput>> CreateOptions(ITeamState team)
        {
            _options.Clear();
            
            foreach (ICommanderState commanderState in _adventureFacade.Commanders.GetForTeam(team.Id))
            {
                MaybeCreateSeekAndDestroyOption(commanderState);
                MaybeCreateMoveToPointOption(commanderState);
            }

            return _options;
        }

        (bool enabled, int activatedByInteractionId) CheckSeekAndDestroy(SeekAndDestroyData data)
        {
            return CheckCondition(data.Behavior.Condition);
        }

        bool CheckMoveToPointIsActive(MoveToPointData data)
        {
            (bool enabled, int triggeredCommanderId) = CheckCondition(data.Behavior.Condition);
            // Waypoints are looked up by the name of the configured waypoint object.
            bool waypointFound = _adventureFacade.MapEntities.TryGetWaypoint(data.Behavior.Waypoint.name,
                out Vector2Int position);
            ICommanderState commander = _adventureFacade.Commanders.Get(data.CommanderId);
            // No option is made for a waypoint position already recorded as reached by this
            // commander.
            return enabled && waypointFound &&
                   !commander.Ai.MoveToPointReachedPositions.Contains(position);
        }

        (bool enabled, int triggeringCommanderId) CheckCondition(AiBehaviorCondition condition)
        {
            // With neither trigger configured, the behaviour is on and no commander is linked,
            // which is shown by -1.
            if (string.IsNullOrEmpty(condition.ActivateOnTrigger) &&
                string.IsNullOrEmpty(condition.DeactivateOnTrigger))
            {
                return (true, -1);
            }
            
            var triggeredTriggers = _adventureState.Ai.TriggeredTriggers;
            
            // The deactivate trigger is checked first, so if both triggers have fired the
            // behaviour is off. The second value is the interactor id of the matching entry.
            if (!string.IsNullOrEmpty(condition.DeactivateOnTrigger))
            {
                foreach (AiTriggerEntry triggeredTrigger in triggeredTriggers)
                {
                    if (triggeredTrigger.TriggerId.Equals(condition.DeactivateOnTrigger))
                        return (false, triggeredTrigger.InteractorId);
                }
            }

            if (!string.IsNullOrEmpty(condition.ActivateOnTrigger))
            {
                foreach (AiTriggerEntry triggeredTrigger in triggeredTriggers)
                {
                    if (triggeredTrigger.TriggerId.Equals(condition.ActivateOnTrigger))
                        return (true, triggeredTrigger.InteractorId);
                }
            }

            // Reached when a configured trigger has not fired. With only a deactivate trigger set
            // and not yet fired, the result is also (false, -1).
            return (false, -1);
        }

        void MaybeCreateSeekAndDestroyOption(ICommanderState commander)
        {   
            SeekAndDestroyData data = GetSeekAndDestroyData(commander); 
            if (data == null) return;
            var checkSeekAndDestroy = CheckSeekAndDestroy(data);
            
            // Nothing is made unless the behaviour is enabled and the level reports a reachable
            // neighbour for the commander.
            if (!checkSeekAndDestroy.enabled || !_adventureFacade.Level.HasReachableNeighbour(commander)) return;
            
            ICommanderState targetCommander = GetTargetCommanderForSeekAndDestroy(data, checkSeekAndDestroy);
            IAiOption<IDecisionInput> aiOption = null;

            if (targetCommander != null && targetCommander.IsAlive)
            {
                // For a target stored in a building, the option targets the building instead,
                // using the first CommanderInteractAction the building offers this commander. If
                // there is none, no option is made.
                if (targetCommander.IsStoredInBuilding())
                {
                    IMapEntity targetBuilding =
                        _adventureFacade.MapEntities.Get(targetCommander.StoredBuildingId);

                    IAIMapEntity aiMapEntity = _adventureFacade.MapEntities.Get<IAIMapEntity>(targetBuilding.Id);

                    foreach (IAiAction action in aiMapEntity.GetInteractionActions(commander.Id))
                    {
                        if (action is CommanderInteractAction interact)
                        {
                            var option = _aiPool.Option.Take<ScriptedCommanderMoveAndConquerMapEntityOption>();
                            
                            option.Reinitialize(commander, targetBuilding, interact);

                            aiOption = option;
                            
                            break;
                        }
                    }   
                }
                else
                {
                    var option =_aiPool.Option.Take<ScriptedCommanderMoveAndAttackOption>();
                    option.Reinitialize(commander, targetCommander);
                    aiOption = option;
                }
            }
            else if (targetCommander == null)
            {
                UnityEngine.Debug.LogError(
                    $"Could not find target commander when configuring scripted seek and destroy behaviour for commander with id {commander.Id}");
            }

            if (aiOption != null)
            {
                _options.Add(aiOption);
            }
        }

        private ICommanderState GetTargetCommanderForSeekAndDestroy(SeekAndDestroyData data, (bool enabled, int activatedByInteractionId) activationData)
        {   
            ICommanderState commanderWithBehavior = _adventureFacade.Commanders.Get(data.CommanderId);

            // The target is the commander whose interaction fired the trigger, looked up by the
            // interactor id returned from CheckCondition.
            if (data.Behavior.TargetCommanderThatTriggered)
            {
                return _adventureFacade.Commanders.Get(activationData.activatedByInteractionId);
            }
            else
            {
                ICommanderState targetCommander = null;
                CommanderReference targetCommanderReference = data.Behavior.TargetCommanderToKill;
                if (targetCommanderReference.Equals(CommanderReference.Random))
                {
                    // -1 means no random target has been picked yet. A random enemy among all
                    // commanders is chosen once and its id is stored on the behaving commander.
                    // Later calls reuse that id even after the target dies, and the caller's alive
                    // check then stops the option.
                    if (commanderWithBehavior.Ai.SeekAndDestroyRandomCommanderId == -1)
                    {
                        if (_adventureFacade.Commanders.All.Where((c) => _decisionInput.AreEnemyPlayers(c, commanderWithBehavior)).GetRandom(out targetCommander))
                            commanderWithBehavior.Ai.SeekAndDestroyRandomCommanderId = targetCommander.Id;
                    }
                    else
                    {
                        targetCommander = _adventureFacade.Commanders.Get(commanderWithBehavior.Ai.SeekAndDestroyRandomCommanderId);
                    }
                }
                else
                {
                    // Otherwise the first commander in All order whose reference matches the
                    // configured one and who is an enemy is chosen; the result is null if none
                    // matches.
                    foreach (ICommanderState c in _adventureFacade.Commanders.All)
                    {
                        if (data.Behavior.TargetCommanderToKill.Equals(c.Reference) && _decisionInput.AreEnemyPlayers(c, commanderWithBehavior))
                        {
                            targetCommander = c;
                            break;
                        }
                    }
                }

                return targetCommander;
            }
        }

        void MaybeCreateMoveToPointOption(ICommanderState commander)
        {
            MoveToPointData data = GetMoveToPointData(commander);
            if (data == null) return;
            
            bool active = CheckMoveToPointIsActive(data);
            
            // The waypoint is looked up again here to get its position for the option.
            bool validWaypoint =
                _adventureFacade.MapEntities.TryGetWaypoint(data.Behavior.Waypoint.name, out Vector2Int point);
            if (active && validWaypoint && _adventureFacade.Level.HasReachableNeighbour(commander))
            {
                var option =_aiPool.Option.Take<ScriptedCommanderMoveToPointOption>();
                option.Reinitialize(commander, point);
                _options.Add(option);
            }
        }

        SeekAndDestroyData GetSeekAndDestroyData(ICommanderState commander)
        {
            // Only entries whose CommanderId matches are wanted. With several, a warning is logged
            // and the first is used; with none, the result is null and the caller skips the
            // behaviour.
            var data = _dataRegistry.GetForTeam<SeekAndDestroyData>(commander.TeamId).Where((d) => d.CommanderId == commander.Id);
            if (data.Count() > 1)
            {
                UnityEngine.Debug.LogWarning($"More than one {nameof(SeekAndDestroyData)} configurations found for commander ({commander.Id}). Will use first but it might be configured improperly. Only one is supported");
            }
            return data.FirstOrDefault();
        }

        MoveToPointData GetMoveToPointData(ICommanderState commander)
        {
            // Follows the same selection rule as GetSeekAndDestroyData, applied to move-to-point
            // entries.
            var data = _dataRegistry.GetForTeam<MoveToPointData>(commander.TeamId).Where((d) => d.CommanderId == commander.Id);
            if (data.Count() > 1)
            {
                UnityEngine.Debug.LogWarning($"More than one {nameof(MoveToPointData)} configurations found for commander ({commander.Id}). Will use first but it might be configured improperly. Only one is supported");
            }
            return data.FirstOrDefault();
        }

        public void Configure(IBlackboard blackboard)
        {
            Blackboard = blackboard;
        }
    }
}
