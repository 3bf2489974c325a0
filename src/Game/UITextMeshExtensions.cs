/*
 * Builds inline icon markup by appending a sprite tag after the given text. Each named helper
 * passes one fixed sprite name to AppendSprite, so all icons share a single tag format and the
 * input string is never changed.
 */
namespace SongsOfConquest
{
    /// <summary>
    /// Appends inline icons to texts as sprite tags, e.g. "12" becomes
    /// "12&lt;sprite name="Gold"&gt;".
    /// </summary>
    public static class UITextMeshExtensions
    {
        /// <summary>
        /// The sprite name goes in as given, between double quotes. A null text gives only the tag,
        /// because interpolation writes null as empty; "12".AppendSprite("Gold") gives 12&lt;sprite
        /// name="Gold"&gt;.
        /// </summary>
        public static string AppendSprite(this string text, string spriteName)
        {
            return $"{text}<sprite name=\"{spriteName}\">";
        }

        /// <summary>
        /// Resource icons: each returns a new string with that resource's icon after the text.
        /// </summary>
        public static string AppendGoldSprite(this string text) => text.AppendSprite("Gold");
        public static string AppendWoodSprite(this string text) => text.AppendSprite("Wood");
        public static string AppendStoneSprite(this string text) => text.AppendSprite("Stone");
        public static string AppendAncientAmberSprite(this string text) => text.AppendSprite("AncientAmber");
        public static string AppendGlimmerweaveSprite(this string text) => text.AppendSprite("Glimmerweave");
        public static string AppendCelestialOreSprite(this string text) => text.AppendSprite("CelestialOre");
        /// <summary>
        /// Stat and unit icons follow the same pattern; AppendTroopIcon uses the sprite name Troop.
        /// </summary>
        public static string AppendOffenseSprite(this string text) => text.AppendSprite("Offense");
        public static string AppendDefenseSprite(this string text) => text.AppendSprite("Defense");
        public static string AppendMovementSprite(this string text) => text.AppendSprite("Movement");
        public static string AppendExperienceSprite(this string text) => text.AppendSprite("Experience");
        public static string AppendTroopIcon(this string text) => text.AppendSprite("Troop");
    }
}
