/*
 * Material choice for troop visuals; InstantiateUISprite uses Default unless told otherwise.
 */
namespace SongsOfConquest.Common
{
    public enum TroopReplacementMaterialType
    {
        Default,
        Silhouette,
        Disabled
    }
}
