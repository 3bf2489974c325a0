/*
 * Lets a string array be formatted with extension syntax, joining its non-empty values by commas
 * through TooltipDescription.FormatArrayValues.
 */
namespace SongsOfConquest.Client.Menu.Tooltip
{
    public static class TooltipFormatExtensions
    {
        /// <summary>
        /// Same as TooltipDescription.FormatArrayValues.
        /// </summary>
        public static string FormatArrayValues(this string[] values)
        {
            return TooltipDescription.FormatArrayValues(values);
        }
    }
}
