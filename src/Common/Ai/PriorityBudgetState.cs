using System.Collections.Generic;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// A list of planned spending, each item with a cost, priority and id. Entries stay in
    /// insertion order; priority is stored here but not used for sorting.
    /// </summary>
    [System.Serializable]
    public class PriorityBudgetState
    {
        [System.Serializable]
        public class Entry
        {
            [SerializeField] private uint _id;
            [SerializeField] private Cost _cost;
            [SerializeField] private uint _priority;
            [SerializeField] private BudgetCategory category;

            public uint Id => _id;
            public Cost Cost => _cost;
            public uint Priority => _priority;
            public BudgetCategory Category => category;

            public Entry(Cost cost, uint priority, uint id, BudgetCategory category = BudgetCategory.None)
            {
                _cost = cost;
                _priority = priority;
                _id = id;
                this.category = category;
            }
        }

        [SerializeField] private List<Entry> _entries = new List<Entry>();
        public List<Entry> Entries => _entries;

        /// <summary>
        /// Duplicate ids are not rejected, so ids must be unique if they are removed later by id.
        /// </summary>
        public void Add(Cost cost, uint priority, uint id, BudgetCategory category)
        {
            _entries.Add(new Entry(cost, priority, id, category));
        }

        public void RemoveAll(BudgetCategory category)
        {
            Entries.RemoveAll(e => e.Category == category);
        }

        /// <summary>
        /// Removes every entry with this id, not just the first.
        /// </summary>
        public void Remove(uint budgetEntryId)
        {
            Entries.RemoveAll(e => e.Id == budgetEntryId);
        }

        /// <summary>
        /// Beside the prioritised entries, the team's resources are split into budget areas
        /// (building, army, misc) that the budget evaluator fills and withdraws from.
        /// </summary>
        [SerializeField] private AiBudget _areaBudget = new AiBudget();

        /// <summary>
        /// The resources set aside for the area; throws if the area was cleared and not added
        /// back.
        /// </summary>
        public ITeamResourcesState Get(AiBudget.BudgetArea area)
        {
            return _areaBudget.Get(area);
        }

        public void Clear(AiBudget.BudgetArea area)
        {
            _areaBudget.Clear(area);
        }

        /// <summary>
        /// Adds the entry's resources to its area.
        /// </summary>
        public void Add(AiBudget.Entry entry)
        {
            _areaBudget.Add(entry);
        }

        public static implicit operator AiBudget(PriorityBudgetState state)
        {
            return state._areaBudget;
        }
    }
}
