/*
 * What a spell may target, numbered explicitly from 0 to 20. Single, all, ranged-only and
 * bacteria-filtered troop choices sit beside commanders, a settlement and tile targets. Empty,
 * Tile, Tiles, TilesInCircle, TilesInAlly and EveryTile are separate members, so compare exact
 * values.
 */
namespace SongsOfConquest.Common.Spells
{
    public enum SpellTargetType
    {
        ///<summary>Affects a tile or terrain. Has nothing to do with UnitTarget.Tile</summary>
        Empty = 0,
        Friendly = 1,
        Enemy = 2,
        AllFriendlies = 3,
        AllEnemies = 4,
        RangedFriendly = 5,
        RangedEnemy = 6,
        AllRangedFriendlies = 7,
        AllRangedEnemies = 8,
        AllWithBacteriaType = 9,
        FriendlyCommander = 10,
        EnemyCommander = 11,
        Tiles = 12,
        AllTroops = 13,
        TilesInCircle = 14,
        Troop = 15,
        EveryTile = 16,
        Tile = 17,
        SelfTroop = 18,
        Settlement = 19,
        TilesInAlly = 20,
    }
}
