using System.Collections.Generic;
using System.Globalization;

namespace SongsOfConquest.Client.Menu.Tooltip
{
    /// <summary>
    /// A simple tooltip: a header and a text, each ready text or a localization key.
    /// </summary>
    public class TooltipDescription
    {
        public string Header;
        public string Text;
        public string HeaderKey;
        public string TextKey;
        public int FactionIndex = -1;

        public TooltipDescription(string text)
        {
            Text = text;
        }

        public TooltipDescription(string header, string text, int factionIndex = -1)
        {
            Header = header;
            Text = text;
            FactionIndex = factionIndex;
        }

        /// <summary>
        /// "Label: value".
        /// </summary>
        public static string FormatStatistic(string label, object value)
        {
            return $"{label}: {Format(value)}";
        }

        /// <summary>
        /// The current value, coloured and followed by the original in brackets when they differ.
        /// </summary>
        public static string FormatStatisticCompareValues(int original, int current)
        {
            return Compare(current.ToString(CultureInfo.InvariantCulture), original.ToString(CultureInfo.InvariantCulture), current.CompareTo(original));
        }

        /// <summary>
        /// For values that cannot be ordered (e.g. ranges) a changed value is highlighted instead.
        /// </summary>
        public static string FormatStatisticCompareValues<T>(T original, T current)
        {
            string text = Format(current);
            if (EqualityComparer<T>.Default.Equals(original, current))
            {
                return text;
            }
            if (current is System.IComparable comparable && original != null)
            {
                return Compare(text, Format(original), comparable.CompareTo(original));
            }
            return $"{text.Highlight()} ({Format(original)})";
        }

        /// <summary>
        /// "current/max", e.g. "12/20".
        /// </summary>
        public static string FormatStatisticSlashValues(object current, object max)
        {
            return $"{Format(current)}/{Format(max)}";
        }

        /// <summary>
        /// A header line followed by the values joined by commas.
        /// </summary>
        public static string FormatArray(string header, string[] values)
        {
            return $"{header}\n{FormatArrayValues(values)}";
        }

        /// <summary>
        /// The values joined by commas; empty values are left out.
        /// </summary>
        public static string FormatArrayValues(string[] values)
        {
            if (values == null)
            {
                return string.Empty;
            }
            var parts = new List<string>(values.Length);
            foreach (string value in values)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    parts.Add(value);
                }
            }
            return string.Join(", ", parts);
        }

        private static string Compare(string current, string original, int comparison)
        {
            if (comparison > 0)
            {
                return $"{current.ColorPositive()} ({original})";
            }
            if (comparison < 0)
            {
                return $"{current.ColorNegative()} ({original})";
            }
            return current;
        }

        private static string Format(object value)
        {
            return value is System.IFormattable formattable
                ? formattable.ToString(null, CultureInfo.InvariantCulture)
                : value?.ToString() ?? string.Empty;
        }
    }
}
