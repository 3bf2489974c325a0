/*
 * Defines the data behind AI game plans. Predicament is a plain condition record that names what
 * to measure (a resource or map entity on the map, an income figure or the bank), a comparison and
 * an amount. AiGamePlanSpecification is a ScriptableObject asset that pairs a list of selection
 * conditions with a list of entries. Each entry holds its own priority conditions and a list of
 * preferences, and both condition lists start empty, so a fresh asset has no conditions.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Economy;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class Predicament : IPredicament
    {
        public enum PredicamentType
        {
            ResourceOnMap,
            MapEntityOnMap,
            ResourceIncome,
            TroopIncomeInResourceCost,
            ResourceIncomeLeftIfTroopsAreBoughtEachTurn,
            ResourceInBank
        }

        public enum ComparisonOperator
        {
            IsLowerThan,
            IsGreaterThan,
            /// <summary>
            /// IsLessThan is an alias with the same underlying value as IsLowerThan, so the two
            /// names compare equal and can be used interchangeably.
            /// </summary>
            IsLessThan = IsLowerThan,
        }

        private PredicamentType _type;
        private ResourceType _resourceType;
        private AdventureMapEntities _mapEntity;
        private ComparisonOperator _if;
        private int _amount;

        public PredicamentType Type
        {
            get => _type;
            set => _type = value;
        }

        public ResourceType ResourceType
        {
            get => _resourceType;
            set => _resourceType = value;
        }

        public AdventureMapEntities MapEntity
        {
            get => _mapEntity;
            set => _mapEntity = value;
        }

        public ComparisonOperator If
        {
            get => _if;
            set => _if = value;
        }

        public int Amount
        {
            get => _amount;
            set => _amount = value;
        }
    }

    /// <summary>
    /// The asset menu attribute lets designers create one of these assets from the Unity editor's
    /// Create menu under the given path.
    /// </summary>
    [CreateAssetMenu(fileName = "AiGamePlan", menuName = "Commanders/AI/Game plan specification")]
    public class AiGamePlanSpecification : ScriptableObject
    {
        [Header("Game plan selection predicaments")]
        [Tooltip("All these predicaments have to be met if this game plan should even be considered")]
        [SerializeField] 
        public List<PredicamentSpecification> CanBeSelectedIf = new List<PredicamentSpecification>();
        
        [SerializeField]
        [Header("Preferences added to pool if selected")]
        [Tooltip("If this game plan is selected, the following preference entries will be up for selection")]
        public List<Entry> Entries = new List<Entry>();

        [Serializable]
        public class Entry
        {
            [Tooltip("Preferences with valid predicaments here will be prioritized. Empty is also a valid predicament")]
            [SerializeField]
            public List<PredicamentSpecification> PrioritizeIf = new List<PredicamentSpecification>();
            
            /// <summary>
            /// This list has no initializer, so an Entry created with new outside Unity
            /// serialization starts with Preferences set to null.
            /// </summary>
            [SerializeField] 
            public List<PreferenceSpecification> Preferences;
        }
    }
}
