/*
 * Keeps army-recruitment records on the AI blackboard in step with the priority budget.
 * AddRecruitment stores a CommanderRecruitArmyBlackboardObject, which may be tied to a new
 * ArmyRecruitment budget entry, and ClearRecruitment removes the object and its entry together. At
 * each think start, a recruitment is cleared when its commander is missing or dead, or its entity
 * is no longer relevant. A budgeted recruitment is also cleared when the commander's chosen region
 * reason no longer points to recruiting at that entity's position. When a new turn belongs to a
 * single AI team, its Building entries are removed, as are any ArmyRecruitment entries that no
 * blackboard object references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class PriorityBudgetLifecycle : IKnowledgeSource, IDisposable
    {
        [Inject] private PriorityBudget _budget;
        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private AdventureDecisionInput _decisionInput;
        [Inject(Id = "ai_team_reasoner")] private IAiReasonerEvents _reasonerEvents;

        /// <summary>
        /// Set only by Configure. Every method that touches the blackboard needs Configure to have
        /// been called first.
        /// </summary>
        private IBlackboard _blackboard;

        public bool IsEnabled { get; } = true;

        [Inject]
        private void Initialize()
        {
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
            _reasonerEvents.OnThinkStart += HandleThinkStart;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
            _reasonerEvents.OnThinkStart -= HandleThinkStart;
        }

        public void AddRecruitment(ICommanderState commander, IMapEntity atMapEntity)
        {
            var recruitment = new CommanderRecruitArmyBlackboardObject(commander.Id, atMapEntity.Id);
            _blackboard.AddObject(recruitment);
        }

        /// <summary>
        /// Create a hard spending cap for the recruitment
        /// </summary>
        public void AddRecruitment
            (ICommanderState commander, IMapEntity atMapEntity, Cost cost, uint priority)
        {
            var team = _adventureFacade.Teams.Get(commander.TeamId);

            // A null cost or null entries means there is nothing to reserve, so the unbudgeted
            // overload is used instead.
            if (cost?.CostEntries != null)
            {
                // The budget entry is created first, so its id can be stored on the blackboard
                // object that tracks it.
                var budgetEntryId = _budget.Add(team, cost, priority, BudgetCategory.ArmyRecruitment);
                var recruitment = new CommanderRecruitArmyBlackboardObject(commander.Id, atMapEntity.Id, budgetEntryId);

                _blackboard.AddObject(recruitment);
            }
            else
            {
                UnityEngine.Debug.LogWarning("Tried to add recruitment data with empty cost (free), but a priority budget was " +
                                 "also provided. Will fallback to not setting a budget since there is no cost");
                AddRecruitment(commander, atMapEntity);
            }
        }

        public void ClearRecruitment(CommanderRecruitArmyBlackboardObject recruitment)
        {
            var commander = _adventureFacade.Commanders.Get(recruitment.CommanderId);
            // For a commander removed from the game, the team is the one holding the budget entry.
            var team = commander != null
                ? _adventureFacade.Teams.Get(commander.TeamId)
                : _adventureFacade.Teams.All.FirstOrDefault(t => _budget.TryGet(t, recruitment.BudgetEntryId, out _));

            // A Remove request is sent only when the object has an entry and a holding team was
            // found. The blackboard object is removed in every case.
            if (recruitment.HasBudgetEntry && team != null)
            {
                _budget.Remove(team, recruitment.BudgetEntryId);
            }

            _blackboard.RemoveObject(recruitment);
        }

        public void ClearRecruitment(uint budgetEntryId)
        {
            CommanderRecruitArmyBlackboardObject recruitment = null;
            foreach (var o in _blackboard.GetObjects<CommanderRecruitArmyBlackboardObject>())
            {
                // Every blackboard object is checked. If several share the id, an error is logged
                // and the last match is the one cleared.
                if (o.HasBudgetEntry && o.BudgetEntryId == budgetEntryId)
                {
                    if (recruitment != null)
                    {
                        UnityEngine.Debug.LogError("Found multiple objects with the same budget ID");
                    }
                    recruitment = o;
                }
            }

            if (recruitment != null)
            {
                ClearRecruitment(recruitment);
            }
            else
            {
                UnityEngine.Debug.LogError($"{nameof(PriorityBudgetLifecycle)} could not find budget entry with id " +
                               $"{budgetEntryId} to clear");
            }
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            var teamIdCount = payload.NewTurn.Teams.Count;
            // Budgets are only touched when the new turn belongs to exactly one team. Payloads
            // that list several teams leave every budget as it is.
            if (teamIdCount == 1)
            {
                var teamId = payload.NewTurn.Teams[0].TeamId;
                var team = _adventureFacade.Teams.Get(teamId);

                if (team.IsAiPlayer())
                {
                    // Building reservations last for one turn only and are dropped at the start of
                    // each of the team's turns.
                    _budget.RemoveAll(team, BudgetCategory.Building);
                    RepairIncompatibleSaves(team);
                }
            }
        }

        /// <summary>
        /// Sadly there was introduced the ability to recruit armies that did not match a budget entry, and then
        /// the state would be saved. This means that budgets without an entry (entry points to some other id) would not 
        /// be cleaned up as normal, and everything "deadlocks" since AI will do... nothing at all.
        /// This is a "solution" to repair incompatible save files. 
        /// </summary>
        private void RepairIncompatibleSaves(ITeamState team)
        {
            var blackboardData = _blackboard.GetObjects<CommanderRecruitArmyBlackboardObject>();

            var idsToRemove = new List<uint>();
            foreach (var entry in team.Ai.Budget.Entries)
            {
                if (entry.Category != BudgetCategory.ArmyRecruitment) continue;

                // An ArmyRecruitment entry is kept only if some budgeted blackboard object carries
                // its id.
                bool entryFound = blackboardData.Any(b => b.HasBudgetEntry && b.BudgetEntryId == entry.Id);
                if (entryFound) continue;

                idsToRemove.Add(entry.Id);
                UnityEngine.Debug.LogError($"Found no corresponding blackboard object keeping track of " +
                               $"budget entry with Id: {entry.Id}. This entry will be removed");
            }

            // Removal requests are sent after the scan of the team's entries has finished.
            idsToRemove.ForEach(entryId => _budget.Remove(team, entryId));
        }

        private void HandleThinkStart()
        {
            // Recruitments are gathered first and cleared after the scan, so no blackboard object
            // is removed while the blackboard's objects are being enumerated.
            var recruitmentsToClear = new List<CommanderRecruitArmyBlackboardObject>();
            foreach (var recruitment in _blackboard.GetObjects<CommanderRecruitArmyBlackboardObject>())
            {
                var commander = _adventureFacade.Commanders.Get(recruitment.CommanderId);
                var entity = _adventureFacade.MapEntities.Get(recruitment.MapEntityId);

                if (!RecruitmentStillRelevant(commander, entity))
                {
                    recruitmentsToClear.Add(recruitment);
                    continue;
                }

                // A budgeted recruitment must also still match the commander's region choice. The
                // selected reason must be Recruit, and the target position must be this entity's
                // position.
                if (recruitment.HasBudgetEntry)
                {
                    var commanderRegion = _decisionInput.CommanderRegion.Get(commander);
                    if (commanderRegion.SelectedReason != SelectReason.Recruit ||
                        commanderRegion.HighValuePosition != entity.Position)
                    {
                        recruitmentsToClear.Add(recruitment);
                    }
                }
            }

            foreach (var recruitment in recruitmentsToClear)
            {
                ClearRecruitment(recruitment);
            }
        }

        private bool RecruitmentStillRelevant(ICommanderState commander, IMapEntity entity)
        {
            // A commander that no longer exists or is dead makes the recruitment irrelevant,
            // without consulting the recruitment decision input.
            if (commander == null || !commander.IsAlive) return false;

            return _decisionInput.ArmyRecruitment.IsEntityRelevantForRecruitment(commander, entity);
        }

        public void Configure(IBlackboard blackboard)
        {
            _blackboard = blackboard;
        }
    }
}
