/*
 * Builds scripted seek-and-destroy options for a team's living, unstored commanders that have a
 * SeekAndDestroyData entry in the AI data registry. Each entry's trigger conditions are checked
 * against the game's triggered-trigger list. When the entry is active and the commander has a
 * reachable neighbour, a target is chosen: either the commander who fired the trigger, or the
 * first non-partner commander matching the configured reference. A living target in the open
 * yields a pooled move-and-attack option. A target stored in a building yields a move-and-conquer
 * option on that building. All options are returned already completed.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Gamestate;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class AiSeekAndDestroyProvider : IAiOptionProvider<ITeamState>, IKnowledgeSource
    {
        private IBlackboard Blackboard { get; set; }
        public bool IsEnabled { get; } = true;

        [Inject] private IAiDataRegistry _dataRegistry;
        [Inject] private IAiPool _aiPool;
        [Inject] private IAdventureState _adventureState;
        [Inject] private ICommonAdventureFacade _adventureFacade;

        /// <summary>
        /// The commander the entry gives the seek-and-destroy behaviour to; the entry keeps only
        /// its id.
        /// </summary>
        private ICommanderState OwningCommander(SeekAndDestroyData data)
        {
            return _adventureFacade.Commanders.Get(data.CommanderId);
        }

        /// <summary>
        /// Returns whether the behaviour is active, plus the interactor id of the deciding trigger,
        /// or -1 when none decided it. Deactivation wins: once the deactivate trigger has fired,
        /// the result is false even if the activate trigger fired too. An activate trigger that is
        /// configured but has not fired gives (false, -1). With neither trigger configured, the
        /// result is (true, -1).
        /// </summary>
        private (bool, int) CheckActivation(SeekAndDestroyData data)
        {
            List<AiTriggerEntry> triggeredTriggers = _adventureState.Ai.TriggeredTriggers;
            if (!string.IsNullOrEmpty(data.Behavior.Condition.DeactivateOnTrigger))
            {
                AiTriggerEntry trigger = triggeredTriggers.FirstOrDefault(t => t.TriggerId.Equals(data.Behavior.Condition.DeactivateOnTrigger));
                if (trigger != null)
                {
                    return (false, trigger.InteractorId);
                }
            }

            if (!string.IsNullOrEmpty(data.Behavior.Condition.ActivateOnTrigger))
            {
                AiTriggerEntry trigger = triggeredTriggers.FirstOrDefault(t => t.TriggerId.Equals(data.Behavior.Condition.ActivateOnTrigger));
                if (trigger != null)
                {
                    return (true, trigger.InteractorId);
                }

                return (false, -1);
            }

            return (true, -1);
        }

        private IAiOption<IDecisionInput> CreateOption(ICommanderState commander)
        {
            SeekAndDestroyData data = GetData(commander);
            IAiOption<IDecisionInput> option = null;
            
            if (data != null)
            {
                (bool activated, int interactorId) = CheckActivation(data);

                if (activated && _adventureFacade.Level.HasReachableNeighbour(OwningCommander(data)))
                {
                    ICommanderState target = null;
                    if (data.Behavior.TargetCommanderThatTriggered)
                    {
                        // interactorId comes from the activate trigger; with no activate trigger
                        // configured it is -1.
                        target = _adventureFacade.Commanders.Get(interactorId);
                    }
                    else
                    {
                        // Commanders on teams in partnership with the owner's team are skipped, so
                        // an ally with the same reference is never chosen; the first match in All
                        // order wins.
                        target = _adventureFacade.Commanders.All.FirstOrDefault(
                            c => !_adventureFacade.Teams.IsInPartnership(
                                c.TeamId, OwningCommander(data).TeamId)
                                && c.Reference.Equals(data.Behavior.TargetCommanderToKill));
                    }

                    if (target != null && target.IsAlive)
                    {
                        // For a stored target, the option is aimed at the building holding it
                        // rather than at the commander.
                        if (target.IsStoredInBuilding())
                        {
                            SongsOfConquest.Common.Entities.IMapEntity building = _adventureFacade.MapEntities.Get(target.StoredBuildingId);

                            var actions = _adventureFacade.MapEntities.Get<SongsOfConquest.Common.Entities.IAIMapEntity>(building.Id).GetInteractionActions(commander.Id);
                            // The type must match exactly, so subclasses of
                            // CommanderInteractAction are not picked; without such an action this
                            // commander gets no option.
                            var actionObj = actions.FirstOrDefault((i) => i.GetType() == typeof(SongsOfConquest.Common.Ai.Adventure.Action.CommanderInteractAction));
                            IAiAction action = actionObj;


                            if (action != null)
                            {
                                ScriptedCommanderMoveAndConquerMapEntityOption moveAndConquerOption = _aiPool.Option.Take<ScriptedCommanderMoveAndConquerMapEntityOption>();
                                // OwningCommander(data) is the same commander as commander here,
                                // because GetData only returns entries whose CommanderId equals
                                // commander.Id.
                                moveAndConquerOption.Reinitialize(OwningCommander(data), building, action);
                                option = moveAndConquerOption;
                            }
                        }
                        else
                        {
                            ScriptedCommanderMoveAndAttackOption moveAndAttackOption = _aiPool.Option.Take<ScriptedCommanderMoveAndAttackOption>();
                            moveAndAttackOption.Reinitialize(OwningCommander(data), target);
                            option = moveAndAttackOption;
                        }
                    }
                }
            }

            return option;
        }

        private SeekAndDestroyData GetData(ICommanderState commander)
        {
            IEnumerable<SeekAndDestroyData> seekAndDestroyDatas
                = _dataRegistry.GetForTeam<SeekAndDestroyData>(commander.TeamId).Where(d => d.CommanderId == commander.Id);
            
            // Count() runs the filtered query once and FirstOrDefault runs it again. With
            // duplicates a warning is logged and only the first entry is used.
            if (seekAndDestroyDatas.Count() > 1)
            {
                UnityEngine.Debug.LogWarning($"More than one {nameof(SeekAndDestroyData)} configurations found for commander ({commander.Id}). Will use first but it might be configured improperly. Only one is supported");
            }
            return seekAndDestroyDatas.FirstOrDefault();
        }

        private IEnumerable<IAiOption<IDecisionInput>> CreateOptions(ITeamState team)
        {
            // Dead and stored commanders are left out, so a commander waiting inside a building
            // gets no option of its own.
            ICommanderState[] commanders =
                _adventureFacade.Commanders.GetForTeam(team.Id, includeDead: false, includeStored: false);
            List<IAiOption<IDecisionInput>> result = new List<IAiOption<IDecisionInput>>();
            foreach (ICommanderState commander in commanders)
            {
                IAiOption<IDecisionInput> option = CreateOption(commander);

                if (option != null)
                {
                    result.Add(option);
                }
            }

            return result;
        }

        /// <summary>
        /// All work happens synchronously before returning; the Async only wraps the finished list.
        /// </summary>
        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ITeamState team)
        {
            return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(
                CreateOptions(team));
        }

        public void Configure(IBlackboard blackboard)
        {
            Blackboard = blackboard;
        }
    }
}
