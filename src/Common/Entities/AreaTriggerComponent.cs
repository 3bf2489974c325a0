/*
 * Blueprint and editor data for area triggers. The blueprint carries a serialized enabled flag
 * that seeds each entity's overridable data and names the server and client behaviour types. The
 * data holds the level-editor settings those behaviours check.
 */
using System;
using UnityEngine;
using SongsOfConquest.Common.Entities.Adventure;
using Fennelia.Utilities.Criteria;

namespace SongsOfConquest.Common.Entities
{
    public class AreaTriggerComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new AreaTriggerComponentOverridableData()
            {
                Enabled = _enabled
            };
        }

        #region Properties

        public override Type ServerComponentType => typeof(ServerAreaTriggerComponent);
        public override Type ClientComponentType => typeof(ClientAreaTriggerComponent);

        public override int Priority => 0;

        #endregion

        [SerializeField] private bool _enabled = true;
    }

    [Serializable]
    public class AreaTriggerComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/Common/ComponentEnabled")] public bool Enabled = true;
        [LevelEditor("LevelEditor/Identifier")] public string TriggerIdentifier = string.Empty;
        /// <summary>
        /// A trigger passes the distance test only when the reported distance is at most this
        /// value.
        /// </summary>
        [LevelEditor("LevelEditor/Trigger/Distance")] public float Distance = 1.0f;
        [LevelEditor("LevelEditor/Trigger/Delay")] public int Delay = 0;
        /// <summary>
        /// New instances start with one Signal entry, and the restriction defaults to Once.
        /// </summary>
        [LevelEditor("LevelEditor/Trigger/Data"), ProfanityFiltered] public System.Collections.Generic.List<TriggerData> TriggerData = new () { new TriggerData() { Type = TriggerType.Signal } };
        [LevelEditor("LevelEditor/InteractionRestriction")] public InteractionRestriction Restriction = new () { Restriction = InteractionRestrictionType.Once };
        [LevelEditor("LevelEditor/GameCriteria")] public GameCriteriaCollection Criteria = new();
    }
}
