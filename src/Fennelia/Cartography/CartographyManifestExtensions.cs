/*
 * Reads per-cell travel costs from the manifest: theme types and decorations through their theme,
 * custom types directly, and effects and standalone decorations through their brush set's blocking
 * flag.
 */
namespace Fennelia.Cartography
{
    public static class CartographyManifestExtensions
    {
        public static float GetTypeTravelCost(this ICartographyManifest manifest, int theme, int type) => manifest.GetTheme(theme).GetType(type).TravelCost;
        public static float GetCustomTypeTravelCost(this ICartographyManifest manifest, int customType) => manifest.GetCustomType(customType).TravelCost;
        public static float GetDecorationTravelCost(this ICartographyManifest manifest, int theme, int decoration) => manifest.GetTheme(theme).GetDecoration(decoration).TravelCost;
        /// <summary>
        /// Effects yield only infinity or 0, never a configured cost.
        /// </summary>
        public static float GetEffectTravelCost(this ICartographyManifest manifest, int index) => manifest.GetEffectBrush(index).GetTravelCost();
        public static float GetStandaloneDecorationTravelCost(this ICartographyManifest manifest, int index) => manifest.GetStandaloneDecorationBrush(index).GetTravelCost();
    }
}
