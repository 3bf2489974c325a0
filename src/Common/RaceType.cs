/*
 * Races with explicit values from 0 to 5.
 */
using SongsOfConquest.Common;

namespace SongsOfConquest.Common
{
    public enum RaceType
    {
        Human = 0,
        Faey = 1,
        Undead = 2,
        Rana = 3,
        Beast = 4,
        Harima = 5
    }
}
