/*
 * Extension predicates on map entity categories that decide blocking, town status and fog
 * visibility.
 */
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities
{
    public static class MapEntityCategoryExtensions
    {
        /// <summary>
        /// Only Utility, Hidden, Trigger and Artistic do not block. Any other value, including
        /// categories added later, blocks by default.
        /// </summary>
        public static bool IsBlocking(this MapEntityCategory category)
        {
            switch (category)
            {
                case MapEntityCategory.Utility:
                case MapEntityCategory.Hidden:
                case MapEntityCategory.Trigger:
                case MapEntityCategory.Artistic:
                    return false;
                default:
                    return true;
            }
        }

        public static bool IsTownOrSettlement(this MapEntityCategory category)
        {
            return category == MapEntityCategory.Town || category == MapEntityCategory.Settlement;
        }

        /// <summary>
        /// Every category except Artistic is hidden by fog.
        /// </summary>
        public static bool IsHiddenByFog(this MapEntityCategory category)
        {
            if (category == MapEntityCategory.Artistic)
                return false;
            
            return true;
        }
    }
}
