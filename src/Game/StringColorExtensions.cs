using System;
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest
{
    /// <summary>
    /// Wraps texts in the rich text tags the UI understands: &lt;color=#RRGGBBAA&gt;, &lt;b&gt; and
    /// &lt;i&gt;. The named colours are those of the current font manifest.
    /// </summary>
    public static class StringColorExtensions
    {
        public static string Color(this string text, Color color)
        {
            return $"<color=#{ToHex(color)}>{text}</color>";
        }

        public static string Color(this string text, FontColor fontColor)
        {
            return text.Color(FontManifest.Load().GetColor(fontColor));
        }

        public static string ColorPositive(this string text) => text.Color(FontColor.Positive);
        public static string ColorNegative(this string text) => text.Color(FontColor.Negative);
        public static string ColorOrange(this string text) => text.Color(FontColor.Orange);
        public static string ColorMovement(this string text) => text.Color(FontColor.Committed);
        public static string Highlight(this string text) => text.Color(FontColor.HaloYellow);
        public static string White(this string text) => text.Color(FontColor.White);
        public static string Green(this string text) => text.Color(FontColor.BrightGreen);
        public static string Red(this string text) => text.Color(FontColor.Red);
        public static string SoftRed(this string text) => text.Color(FontColor.IconLightTomato);
        public static string Magenta(this string text) => text.Color(FontColor.TextMagenta);
        public static string Grey(this string text) => text.Color(FontColor.Grey);

        public static string Bold(this string text) => $"<b>{text}</b>";
        public static string Italic(this string text) => $"<i>{text}</i>";

        /// <summary>
        /// Eight hex digits, red, green, blue and alpha, each channel clamped to 0..1 first.
        /// </summary>
        private static string ToHex(Color color)
        {
            return $"{ToByte(color.r):X2}{ToByte(color.g):X2}{ToByte(color.b):X2}{ToByte(color.a):X2}";
        }

        private static int ToByte(float channel)
        {
            return (int)Math.Round(Math.Clamp(channel, 0f, 1f) * 255f);
        }

        /// <summary>The warm stone grey of secondary figures, e.g. list counts.</summary>
        public static string WarmStone(this string text) => text.Color(new Color(0.78f, 0.72f, 0.62f, 1f));

        /// <summary>A colour given as hex digits without '#', RRGGBB or RRGGBBAA.</summary>
        public static string Color(this string text, string hexColor) => $"<color=#{hexColor}>{text}</color>";
    }
}
