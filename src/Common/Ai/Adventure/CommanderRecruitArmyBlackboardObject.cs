/*
 * Serializable blackboard entry linking a commander to a map entity, with an optional budget entry
 * id whose presence is tracked by a separate flag.
 */
using System;
using Fennelia.UtilityAI.Blackboard;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class CommanderRecruitArmyBlackboardObject : IBlackboardObject
    {
        [SerializeField] private int _commanderId;
        [SerializeField] private int _mapEntityId;
        [SerializeField] private uint _budgetEntryId;
        [SerializeField] private bool _hasBudgetEntry;

        public int CommanderId => _commanderId;
        public int MapEntityId => _mapEntityId;
        public uint BudgetEntryId
        {
            get
            {
                // Reading without an entry logs an error but still returns the stored value, which
                // is 0 after the two-argument constructor.
                if (!HasBudgetEntry)
                {
                    UnityEngine.Debug.LogError("There is no budget entry but something tries to access a budget id. Check HasBudgetEntry to determine that a valid budget Id exists");
                }
                
                return _budgetEntryId;
            }
        }

        public bool HasBudgetEntry => _hasBudgetEntry;

        /// <summary>
        /// Chains to the three-argument constructor, which sets the flag true, so the body must
        /// clear it afterwards.
        /// </summary>
        public CommanderRecruitArmyBlackboardObject(int commanderId, int mapEntityId)
            : this(commanderId, mapEntityId, default)
        {
            _hasBudgetEntry = false;
        }

        public CommanderRecruitArmyBlackboardObject(int commanderId, int mapEntityId, uint budgetEntryId)
        {
            _commanderId = commanderId;
            _mapEntityId = mapEntityId;
            _budgetEntryId = budgetEntryId;
            _hasBudgetEntry = true;
        }
    }
}
