/*
 * Describes one AI behaviour set up in the level editor: its type, the trigger names that switch
 * it on and off, and fields that matter only for certain types. Each LevelEditorShowIf attribute
 * names a check method, and that method decides from BehaviorType whether the field is shown.
 */
using System;
using UnityEngine.Scripting;

namespace SongsOfConquest.Common
{
    [Serializable]
    public class AiBehaviorReference
    {
        public AiBehaviorType BehaviorType;
        public AiBehaviorCondition Condition = new AiBehaviorCondition();

        [LevelEditorShowIf(nameof(SeekAndDestroyCheck))]
        public bool TargetCommanderThatTriggered;

        [LevelEditorShowIf(nameof(TargetCommanderCheck))]
        public CommanderReference TargetCommanderToKill;

        [LevelEditorShowIf(nameof(MoveToPointCheck))]
        public Entities.Adventure.WaypointReference Waypoint;

        [LevelEditorShowIf(nameof(ThreatPerceptionModifierCheck))]
        public AiThreatPerceptionModifier ThreatPerceptionModifier;
        
        /// <summary>
        /// Preserve keeps these methods from Unity code stripping, since the attributes refer to
        /// them only by name.
        /// </summary>
        [Preserve]
        public bool TargetCommanderCheck()
        {
            // True only for SeekAndDestroy when the behaviour is not aimed at the commander that
            // triggered it.
            return SeekAndDestroyCheck() && !TargetCommanderThatTriggered;
        }
        
        [Preserve]
        public bool SeekAndDestroyCheck()
        {
            return BehaviorType == AiBehaviorType.SeekAndDestroy;
        }

        [Preserve]
        public bool MoveToPointCheck()
        {
            return BehaviorType == AiBehaviorType.MoveToPoint;
        }

        [Preserve]
        public bool ThreatPerceptionModifierCheck()
        {
            return BehaviorType == AiBehaviorType.ModifyThreatPerception;
        }

        /// <summary>
        /// A call with no arguments binds to this constructor rather than to the one with the
        /// optional parameter below.
        /// </summary>
        public AiBehaviorReference()
        {
            BehaviorType = AiBehaviorType.Default;
        }

        public AiBehaviorReference(AiBehaviorType type = AiBehaviorType.Default)
        {
            BehaviorType = type;
        }
    }

    [Serializable]
    public class AiBehaviorCondition
    {
        public string ActivateOnTrigger = string.Empty;
        public string DeactivateOnTrigger = string.Empty;
    }
}
