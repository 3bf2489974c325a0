/*
 * Per-entity stamp flags that can be edited in the level editor. Each AllowOverriding flag lets
 * one cartography layer of the stamp be written: CreateStamps skips a layer whose flag is false,
 * and a false theme flag also drops the faction theme tiles. IgnoreOccupiedTiles makes
 * GetValueUpdates drop updates that fall on occupied tiles.
 */
using System;

namespace SongsOfConquest.Common.Entities
{
    [Serializable]
    public class StampComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/StampComponentOverridableData/IgnoreOccupiedTiles", false)]
        public bool IgnoreOccupiedTiles;
        
        [LevelEditor("LevelEditor/StampComponentOverridableData/ThemeOverride", false)]
        public bool AllowOverridingTheme = true;

        [LevelEditor("LevelEditor/StampComponentOverridableData/TypeOverride", false)]
        public bool AllowOverridingType = true;

        [LevelEditor("LevelEditor/StampComponentOverridableData/WaterOverride", false)]
        public bool AllowOverridingWater = true;

        [LevelEditor("LevelEditor/StampComponentOverridableData/DecorationOverride", false)]
        public bool AllowOverridingDecoration = true;

        [LevelEditor("LevelEditor/StampComponentOverridableData/StandAloneDecorationOverride", false)]
        public bool AllowOverridingStandAloneDecoration = true;
        
        [LevelEditor("LevelEditor/StampComponentOverridableData/EffectsOverride", false)]
        public bool AllowOverridingEffects = true;
        
        [LevelEditor("LevelEditor/StampComponentOverridableData/RoadOverride", false)]
        public bool AllowOverridingRoad = true;
    }
}
