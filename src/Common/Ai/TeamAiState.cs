/*
 * Groups one team's serialized AI data: wanted army value, grudges, prioritized and area budgets,
 * selector state and selected build plans. Each starts as a new default instance.
 */
using System;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Economy;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Ai
{
    [Serializable]
    public class TeamAiState : ITeamAiState
    {
        [SerializeField] private int _wantedArmyValue;
        public int WantedArmyValue { get => _wantedArmyValue; set => _wantedArmyValue = value; }

        [SerializeField]
        private AiGrudge _grudge = new AiGrudge();
        public AiGrudge Grudge { get => _grudge; set { _grudge = value; } }
        
        /// <summary>
        /// Unity loads data serialized under the name _priorityBudget into this field.
        /// </summary>
        [FormerlySerializedAs("_priorityBudget")]
        [SerializeField] private PriorityBudgetState priorityBudgetState = new PriorityBudgetState();
        /// <summary>
        /// If deserialization leaves the field null, the first read creates and stores an empty
        /// budget, so Budget never returns null. Grudge, SelectorState and SelectedBuildPlans have
        /// no such guard.
        /// </summary>
        public PriorityBudgetState Budget => priorityBudgetState ??= new PriorityBudgetState();

        [SerializeField] private AiSelectorState _selectorState = new AiSelectorState();
        public AiSelectorState SelectorState => _selectorState;

        [SerializeField] private AISelectedBuildPlans _selectedBuildPlans = new AISelectedBuildPlans();
        public AISelectedBuildPlans SelectedBuildPlans => _selectedBuildPlans;
    }
}
