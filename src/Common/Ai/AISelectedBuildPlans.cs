/*
 * Keeps one AI build plan entry per map entity id in a dictionary while the game runs. Unity does
 * not serialize dictionaries, so the dictionary is saved and loaded as two parallel lists.
 * OnBeforeSerialize flattens the dictionary into those lists, and OnAfterDeserialize rebuilds the
 * dictionary from them. GetPlan, SetPlan and HasPlan only ever touch the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Ai.Adventure;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Ai
{
    [Serializable]
    public class AISelectedBuildPlans : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Pairs a build plan with the turn number it was picked on. Both are fixed at construction
        /// and exposed read-only.
        /// </summary>
        [Serializable]
        public class AiBuildPlanEntry
        {
            [UnityEngine.SerializeField] private int _turnSelected;
            [UnityEngine.SerializeField] private AiBuildPlan _plan;

            public AiBuildPlan Plan { get => _plan; }
            public int TurnSelected { get => _turnSelected; }

            public AiBuildPlanEntry(AiBuildPlan plan, int turnSelected)
            {
                _plan = plan;
                _turnSelected = turnSelected;
            }
        }

        [UnityEngine.SerializeField] private List<int> _mapEntityIds = new List<int>();
        [UnityEngine.SerializeField] List<AiBuildPlanEntry> _buildPlans = new List<AiBuildPlanEntry>();

        private Dictionary<int, AiBuildPlanEntry> _runTimeMap = new Dictionary<int, AiBuildPlanEntry>();

        /// <summary>
        /// Hands out the live dictionary itself, so callers see every later change and can also
        /// change the stored plans.
        /// </summary>
        public Dictionary<int, AiBuildPlanEntry> All { get => _runTimeMap; }

        /// <summary>
        /// Gets the plan associated with the given map entity Id
        /// </summary>
        /// <returns>The AI plan. Null if no plan is found for the map entity</returns>
        public AiBuildPlanEntry GetPlan(int mapEntityId)
        {
            return _runTimeMap.TryGetValue(mapEntityId, out var planEntry) ? planEntry : null;
        }

        /// <summary>
        ///  Sets the plan associated with the given map entity Id
        /// </summary>
        public void SetPlan(int mapEntityId, AiBuildPlanEntry planEntry)
        {
            // Replaces any entry already stored for the id.
            _runTimeMap[mapEntityId] = planEntry;
        }

        public bool HasPlan(int mapEntityId)
        {
            return _runTimeMap.ContainsKey(mapEntityId);
        }

        public void OnBeforeSerialize()
        {
            // New lists sized to the dictionary replace the old ones, so no stale pairs carry over
            // from an earlier save.
            _mapEntityIds = new List<int>(_runTimeMap.Count);
            _buildPlans = new List<AiBuildPlanEntry>(_runTimeMap.Count);

            // Each key and its value are appended in the same step, so index i of both lists
            // always belongs to one pair.
            _runTimeMap.ForEach(kvp =>
            {
                _mapEntityIds.Add(kvp.Key);
                _buildPlans.Add(kvp.Value);
            });
        }

        public void OnAfterDeserialize()
        {
            if (_mapEntityIds.Count != _buildPlans.Count)
            {
                throw new System.Runtime.Serialization.SerializationException("Differing lengths of keys and values in serialization of AI Build plans");
            }

            _runTimeMap = new Dictionary<int, AiBuildPlanEntry>();
            for (int i = 0; i < _mapEntityIds.Count; i++)
            {
                // Dictionary.Add throws on a repeated id, so duplicate keys in saved data make the
                // load fail.
                _runTimeMap.Add(_mapEntityIds[i], _buildPlans[i]);
            }
        }
    }
}
