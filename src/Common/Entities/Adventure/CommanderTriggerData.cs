/*
 * Serializable level-editor settings for a trigger fired by a commander, with its trigger list,
 * interaction restriction and the per-interaction stats that restriction checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class CommanderTriggerData
    {
        public CommanderTriggerState State;

        [LevelEditorHideIf("State", CommanderTriggerState.Disabled)]
        public string TriggerIdentifier;

        [LevelEditorHideIf("State", CommanderTriggerState.Disabled)]
        public CommanderTriggerType Type;

        [LevelEditorHideIf("State", CommanderTriggerState.Disabled)]
        public int Delay;

        /// <summary>
        /// Preserve keeps this reflection-only target from being stripped; it shows Distance only
        /// for enabled area triggers.
        /// </summary>
        [Preserve]
        private bool ShouldShowDistanceEditor()
        {
            return State != CommanderTriggerState.Disabled && Type == CommanderTriggerType.Area;
        }

        [LevelEditorShowIf("ShouldShowDistanceEditor")]
        public float Distance = 3;

        [LevelEditorHideIf("State", CommanderTriggerState.Disabled)]
        public List<TriggerData> TriggerData = new List<TriggerData>();

        /// <summary>
        /// Defaults to allowing a single interaction.
        /// </summary>
        [LevelEditorHideIf("State", CommanderTriggerState.Disabled)]
        public InteractionRestriction Restriction = new InteractionRestriction()
        {
            Restriction = InteractionRestrictionType.Once
        };

        [LevelEditorHide]
        public List<InteractionStats> InteractionStats = new List<InteractionStats>();

        /// <summary>
        /// Round-trips through JsonUtility, so the copy gets its own lists instead of sharing them
        /// with this instance.
        /// </summary>
        public CommanderTriggerData Copy()
        {
            return JsonUtility.FromJson<CommanderTriggerData>(JsonUtility.ToJson(this));
        }
    }
}
