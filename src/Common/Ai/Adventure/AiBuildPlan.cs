/*
 * Serializable build-plan data edited in the Unity inspector: whether it suits an opening, which
 * settlement type it applies to, its entries and a display name. The getters keep callers from
 * seeing unset fields.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class AiBuildPlan : IAiBuildPlan
    {
        public enum ApplicableTypes
        {
            Town = 0,
            SmallSettlement = 15,
            LargeSettlement = 16,
        }
        
        [Tooltip("To help the AI pick a good starting buildplan, check this if this is a good buildplan to start with")]
        [SerializeField] private bool isSuitableAsFirst;
        public bool IsSuitableAsFirst => isSuitableAsFirst;

        [SerializeField] private ApplicableTypes _applicableFor;
        public ApplicableTypes ApplicableFor => _applicableFor;

        [SerializeField] private AiBuildPlanEntry[] _entries;
        /// <summary>
        /// Never returns null: an unassigned array reads as an empty one.
        /// </summary>
        public AiBuildPlanEntry[] Entries => _entries ?? Array.Empty<AiBuildPlanEntry>();

        [SerializeField] private string _name;
        public string Name => string.IsNullOrEmpty(_name) ? "<Unnamed>" : _name;
    }
}
