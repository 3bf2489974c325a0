/*
 * Where a teleport spell lands: a tile, a troop or a random neighbour.
 */
namespace SongsOfConquest.Common.Spells
{
    public enum SpellTeleportDestination
    {
        Tile = 0,
        Troop = 1,
        RandomNeighbour = 2,
    }
}
