/*
 * Editor blueprint for stamps: its serialized level and wall entries become the static data, and
 * its six override toggles are copied into new overridable data on each call.
 * AllowOverridingEffects and IgnoreOccupiedTiles are not set here, so they keep the data class
 * defaults of true and false.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    public class StampComponent : AbstractMapEntityComponentBlueprint
    {
        [SerializeField]
        StampComponentStaticData _data;

        [SerializeField]
        bool _allowOverridingTheme = true;

        [SerializeField]
        bool _allowOverridingType = true;

        [SerializeField]
        bool _allowOverridingWater = true;

        [SerializeField]
        bool _allowOverridingDecoration = true;

        [SerializeField]
        bool _allowOverridingStandAloneDecoration = true;
        
        [SerializeField]
        bool _allowOverridingRoad = true;

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new StampComponentOverridableData
            {
                AllowOverridingTheme = _allowOverridingTheme,
                AllowOverridingType = _allowOverridingType,
                AllowOverridingWater = _allowOverridingWater,
                AllowOverridingDecoration = _allowOverridingDecoration,
                AllowOverridingStandAloneDecoration = _allowOverridingStandAloneDecoration,
                AllowOverridingRoad = _allowOverridingRoad,
            };
        }

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            // Returns the same serialized instance on every call, so all entities built from this
            // blueprint share it.
            return _data;
        }

        public override Type ServerComponentType => typeof(ServerStampComponent);
        public override Type ClientComponentType => typeof(ClientStampComponent);
        public override int Priority => 0;
    }
}
