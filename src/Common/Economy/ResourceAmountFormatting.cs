using System.Globalization;

namespace SongsOfConquest.Common.Economy
{
    /// <summary>
    /// Shows a resource amount as text followed by the resource's inline icon, e.g. 15 gold becomes
    /// "15&lt;sprite name="Gold"&gt;".
    /// </summary>
    public static class ResourceAmountFormatting
    {
        public static string FormatGold(this int amount) => Format(amount).AppendGoldSprite();
        public static string FormatStone(this int amount) => Format(amount).AppendStoneSprite();
        public static string FormatWood(this int amount) => Format(amount).AppendWoodSprite();
        public static string FormatAncientAmber(this int amount) => Format(amount).AppendAncientAmberSprite();
        public static string FormatGlimmerweave(this int amount) => Format(amount).AppendGlimmerweaveSprite();
        public static string FormatCelestialOre(this int amount) => Format(amount).AppendCelestialOreSprite();

        private static string Format(int amount) => amount.ToString(CultureInfo.InvariantCulture);
    }
}
