/*
 * Every member has an explicit number, so adding or reordering members leaves the existing values
 * unchanged.
 */
namespace SongsOfConquest
{
    /// <summary>
    /// Identifies a special effect played on the adventure map.
    /// </summary>
    public enum AdventureSpecialEffectType
    {
        /// <summary>
        /// None is 0, so the default value of this enum, such as an unset field, reads as None
        /// rather than as any real effect.
        /// </summary>
        None = 0,
        NoEffect = 1,
        EmptyEffect = 2,
        Normal = 3,
        ActorDissapeEffect = 4,
        BlackMagic = 5,
        CommanderDeath = 6,
        CommanderSpawn = 7,
        ConvertCommander = 8,
        DestroyStampBuilding = 9,
        DestroyStampBuildingSmallCloud = 10,
        DestroyStampBuildingSmallerCloud = 11,
        Disintegration = 12,
        Game_BuildingDemolition = 13,
        Game_TileBuildingCreate = 14,
        HeroComeEffectWatersHeroic = 15,
        HeroGoEffectTrickery = 16,
        HostileDie = 17,
        StampDiffuseSmokeEffect = 18,
        StampLothSpawnEffect = 19,
        StampSimpleSpawnEffect = 20,
        StampSmallSmokeEffect = 21,
        StampSpawnEffect = 22,
        WielderTransform = 23,
    }
}
