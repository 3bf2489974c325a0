/*
 * Serializable AI preference. Type tells which of the three arrays applies: building multipliers
 * keyed by plan entry type, entity and research, mood-based behavior multipliers, or whole build
 * plans. PreferenceDecisionInput reads Behaviors from Behaviors-type preferences and Buildings
 * from Buildings-type preferences.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class Preference
    {
        public enum PreferType
        {
            Behaviors,
            Buildings,
            BuildPlans
        }
        
        [Serializable]
        public class Building
        {
            public AiPlanEntryType Type;
            public AdventureMapEntities Entity;
            public ResearchTypes Research;
            /// <summary>
            /// The inspector slider limits the multiplier to 0 to 10, and a value of 1 leaves a
            /// score unchanged.
            /// </summary>
            [Range(0.0f, 10.0f), Tooltip("1 is normal, above 1 means more often, 0 means never")]
            public float ScoreMultiplier;
        }
        
        [Serializable]
        public class Behavior
        {
            private AiPlayerMood _aiPlayerMood;
            private float _scoreMultiplier;

            public AiPlayerMood AiPlayerMood
            {
                get => _aiPlayerMood;
                set => _aiPlayerMood = value;
            }

            public float ScoreMultiplier
            {
                get => _scoreMultiplier;
                set => _scoreMultiplier = value;
            }
        }
        
        public PreferType Type;
        public Building[] Buildings;
        public Behavior[] Behaviors;
        public AiBuildPlan[] BuildPlans;
    }
}
