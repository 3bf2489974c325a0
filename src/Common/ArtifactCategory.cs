/*
 * Artifact categories with sparse fixed values, Any at 0 and Unlisted at 99.
 */
namespace SongsOfConquest.Common
{
    public enum ArtifactCategory
    {
        Any = 0,
        Weapons = 1,
        Armor = 2,
        Trinkets = 10,
        Unlisted = 99
    }
}
