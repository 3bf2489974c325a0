/*
 * Holds the editable per-entity settings for a magic gate key, along with logic its client, server
 * and AI variants share. The key keeps its gate status in the overridable data. SetStatus writes
 * that status and then notifies any onStatusChanged subscriber. Interaction checks go through the
 * configured restriction, after the configured text and sound keys are copied into it. A visit
 * counts as done when that check says to ignore the entity.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class MagicGateKeyComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/MagicGateKeyComponentOverridableData/Status")]
        public MagicGateStatus status;
        [LevelEditor("LevelEditor/MagicGateKeyComponentOverridableData/EnableStatusChangeTexts")]
        public bool DisplayStatusChangedMessage = true;
        [LevelEditor("LevelEditor/InteractionRestriction")]
        public InteractionRestriction Restriction = new InteractionRestriction() {Restriction = InteractionRestrictionType.None};
        [LevelEditor("LevelEditor/MagicGateKeyComponentOverridableData/UnableToInteractSoundKey")]
        public string SoundKey = "";
        [LevelEditor("LevelEditor/MagicGateKeyComponentOverridableData/UnableToInteractTextKey"), ProfanityFiltered]
        public string TextKey = "";
    }

    /// <summary>
    /// The static data type is the barrier's, so the key reads its color from the same kind of data
    /// as a barrier. isBarrier returning false is what tells a key apart from a barrier through
    /// IMagicGateCommonComponent.
    /// </summary>
    public abstract class
        CommonMagicGateKeyComponent : AbstractAdventureMapEntityComponent<MagicGateKeyComponentOverridableData,
            MagicGateBarrierComponentStaticData, IMagicGateCommonComponent>, IMagicGateCommonComponent
    {
        public Action<MagicGateStatus> onStatusChanged { get; set; }

        public MagicGateColor color => StaticData.color;
        public bool isBarrier => false;

        public void SetStatus(MagicGateStatus status)
        {
            this.OverridableData.status = status;
            onStatusChanged?.Invoke(status);
        }

        public MagicGateStatus GetStatus()
        {
            return OverridableData.status;
        }

        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            // These are copied in on every call so that the restriction's result carries this
            // key's configured text and sound.
            OverridableData.Restriction.LocalizationKey = OverridableData.TextKey;
            OverridableData.Restriction.SoundKey = OverridableData.SoundKey;
            return OverridableData.Restriction.CanInteract(interactorId, AdventureFacade, Entity.InteractionStats,
                GetType(), FactionLookup);
        }

        public override bool IsActive()
        {
            return OverridableData.Restriction.IsActive(Entity.InteractionStats);
        }

        /// <summary>
        /// A visit is counted when the restriction says to ignore the entity, whether movement then
        /// proceeds or stops. Interact results count as not yet visited.
        /// </summary>
        public override bool DidVisit(int interactorId)
        {
            var result = CanInteract(interactorId);
            return result.Result == MapEntityValidationResult.ResultType.IgnoreAndProceed ||
                   result.Result == MapEntityValidationResult.ResultType.IgnoreAndStop;
        }
    }
}
