/*
 * Serializable per-entity settings for the interactable component, exposed to the level editor.
 * The shared and server components read them when validating interactions and running triggers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Utilities;
using Fennelia.Utilities;
using Fennelia.Utilities.Criteria;
using UnityEngine;
using ContentProfileType = Fennelia.Utilities.ContentProfileType;

namespace SongsOfConquest.Common.Entities
{
    [System.Serializable]
    public class InteractableComponentOverridableData : IMapEntityComponentOverridableData
    {
        public Vector2Int[] LocalInteractionPoints;
        
        [LevelEditor("LevelEditor/ComponentStatus")]
        public ComponentStatus Status = new ComponentStatus();
        
        [LevelEditor("LevelEditor/Identifier")]
        public string TriggerIdentifier = string.Empty;
        
        [LevelEditor("LevelEditor/Trigger/Delay")]
        public int Delay;
        
        [LevelEditor("LevelEditor/Trigger/Data")]
        [ProfanityFiltered]
        public List<TriggerData> TriggerData = new List<TriggerData>();
        
        /// <summary>
        /// Defaults to a once-only restriction. The server component asks for a forced interaction
        /// whenever the restriction is anything other than None.
        /// </summary>
        [LevelEditor("LevelEditor/InteractionRestriction")]
        public InteractionRestriction Restriction = new InteractionRestriction()
        {
            Restriction = InteractionRestrictionType.Once
        };
        
        [LevelEditor("LevelEditor/GameCriteria")]
        public GameCriteriaCollection Criteria = new GameCriteriaCollection();
        
        
        /// <summary>
        /// Copies every field except the interaction points. The trigger list becomes a new list
        /// with the same elements, so adding or removing entries on one side leaves the other
        /// alone. The remaining fields are assigned directly.
        /// </summary>
        public void CopyTo(InteractableComponentOverridableData other)
        {
            other.Status = Status;
            other.TriggerIdentifier = TriggerIdentifier;
            other.Delay = Delay;
            other.TriggerData = TriggerData.ToList();
            other.Restriction = Restriction;
            other.Criteria = Criteria;
        }
    }
}
