/*
 * Holds one shared font manifest and a shared list of handlers in static fields, so every caller
 * of Load gets the same instance and registration outlives any one manifest. Colours come from a
 * fixed static palette that every manifest reads whatever its size. A handler is added at most
 * once, and registering it at startup also calls it straight away with the shared manifest.
 * Unregistering reports whether the handler was in the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// The font manifest in use (one per font size setting) and the handlers that follow it.
    /// Load gives the current one; Apply switches to another and tells every registered handler.
    /// </summary>
    public class FontManifest : IFontManifest
    {
        /// <summary>
        /// Shared by every manifest, whatever its size, and several names map to the same colour.
        /// Each entry is built by Rgb from byte channels at full opacity. The Default entry must
        /// stay, because GetColor falls back to it.
        /// </summary>
        private static readonly Dictionary<FontColor, Color> _palette = new Dictionary<FontColor, Color>
        {
            { FontColor.Default, Rgb(0xE8, 0xDC, 0xC4) },
            { FontColor.def, Rgb(0xE8, 0xDC, 0xC4) },
            { FontColor.TextDefault, Rgb(0xE8, 0xDC, 0xC4) },
            { FontColor.NormalText, Rgb(0xE8, 0xDC, 0xC4) },
            { FontColor.Body, Rgb(0xD8, 0xCC, 0xB4) },
            { FontColor.Main, Rgb(0xF2, 0xE6, 0xCE) },
            { FontColor.Prefab, Rgb(0xE8, 0xDC, 0xC4) },
            { FontColor.subHeader, Rgb(0xC9, 0xB2, 0x8A) },
            { FontColor.White, Rgb(0xFF, 0xFF, 0xFF) },
            { FontColor.WHITE, Rgb(0xFF, 0xFF, 0xFF) },
            { FontColor.TextWhite, Rgb(0xFA, 0xF6, 0xEE) },
            { FontColor.White2, Rgb(0xF0, 0xEC, 0xE4) },
            { FontColor.BLACK, Rgb(0x00, 0x00, 0x00) },
            { FontColor.BLUE, Rgb(0x3A, 0x6E, 0xD8) },
            { FontColor.CadetBlue, Rgb(0x5F, 0x9E, 0xA0) },
            { FontColor.Aquamarine, Rgb(0x7F, 0xFF, 0xD4) },
            { FontColor.Grey, Rgb(0x9A, 0x9A, 0x9A) },
            { FontColor.GreyText, Rgb(0xA8, 0xA0, 0x94) },
            { FontColor.DarkGray, Rgb(0x6A, 0x6A, 0x6A) },
            { FontColor.DisabledText, Rgb(0x80, 0x7A, 0x70) },
            { FontColor.promptMuted, Rgb(0x8C, 0x84, 0x78) },
            { FontColor.Untradable, Rgb(0x8C, 0x84, 0x78) },
            { FontColor.DarkBrown, Rgb(0x4A, 0x33, 0x22) },
            { FontColor.Red, Rgb(0xE0, 0x40, 0x40) },
            { FontColor.AA_Red, Rgb(0xD0, 0x30, 0x30) },
            { FontColor.ErrorRed, Rgb(0xFF, 0x45, 0x45) },
            { FontColor.HighlighRed, Rgb(0xFF, 0x60, 0x60) },
            { FontColor.IconRed, Rgb(0xE0, 0x50, 0x50) },
            { FontColor.IconLightTomato, Rgb(0xFF, 0x7F, 0x6A) },
            { FontColor.Negative, Rgb(0xE0, 0x55, 0x4A) },
            { FontColor.Positive, Rgb(0x7C, 0xD0, 0x6A) },
            { FontColor.BrightGreen, Rgb(0x66, 0xFF, 0x66) },
            { FontColor.IconGreen, Rgb(0x5C, 0xC0, 0x5C) },
            { FontColor.Neutral, Rgb(0xE8, 0xDC, 0xC4) },
            { FontColor.Orange, Rgb(0xF0, 0x96, 0x30) },
            { FontColor.Warning, Rgb(0xF0, 0xB0, 0x30) },
            { FontColor.WarningSecondary, Rgb(0xE8, 0xC8, 0x60) },
            { FontColor.Gold16, Rgb(0xE6, 0xC2, 0x4A) },
            { FontColor.HaloYellow, Rgb(0xFF, 0xE6, 0x80) },
            { FontColor.MenuLightYellow, Rgb(0xF5, 0xE6, 0xB0) },
            { FontColor.Committed, Rgb(0x9E, 0xC8, 0xFF) },
            { FontColor.TextMagenta, Rgb(0xE0, 0x5A, 0xC8) },
            { FontColor.IconEndOfTurnPurple, Rgb(0xB0, 0x7C, 0xE8) },
            { FontColor.IconDarkBlight, Rgb(0x5A, 0x3A, 0x6A) },
        };

        /// <summary>
        /// A List, so Contains and Remove match handlers by Equals and lookups scan the whole list.
        /// </summary>
        private static readonly List<IFontManifestChangeHandler> _handlers = new List<IFontManifestChangeHandler>();
        /// <summary>
        /// Initialised after _palette because static fields are set in the order they are written.
        /// It starts as a manifest of the Default size, and Load returns it.
        /// </summary>
        private static FontManifest _current = new FontManifest(FontManifestSize.Default);

        /// <summary>
        /// Read only by GetSize; colour lookups do not depend on it.
        /// </summary>
        private readonly FontManifestSize _size;

        public FontManifest(FontManifestSize size)
        {
            _size = size;
        }

        /// <summary>
        /// Returns the shared instance rather than a new one, so every caller sees the same
        /// manifest.
        /// </summary>
        public static FontManifest Load() => _current;

        /// <summary>
        /// Follows manifest changes from now on; at startup the handler is also told the current
        /// manifest right away. A handler is registered once however often this is called.
        /// </summary>
        public static void RegisterManifestChangeHandler(IFontManifestChangeHandler handler, bool isStartup)
        {
            // Keeps a handler from being added twice, so registering it again from another place
            // adds no second entry.
            if (!_handlers.Contains(handler))
            {
                _handlers.Add(handler);
            }

            // When not at startup the handler is only added, and the shared manifest does not call
            // it here.
            if (isStartup)
            {
                // Runs even when the handler was already registered, so a repeated startup
                // registration calls it again.
                handler.OnFontManifestChanged(_current);
            }
        }

        public static bool TryUnregisterManifestChangeHandler(IFontManifestChangeHandler handler)
        {
            // Returns false when the handler was not registered; Register allows no duplicates, so
            // one Remove takes it out entirely.
            return _handlers.Remove(handler);
        }

        public FontManifestSize GetSize() => _size;

        /// <summary>
        /// Colours not in the palette fall back to the default text colour.
        /// </summary>
        public Color GetColor(FontColor fontColor)
        {
            // One dictionary lookup; the fallback indexer cannot throw while Default is in the
            // palette.
            return _palette.TryGetValue(fontColor, out Color color) ? color : _palette[FontColor.Default];
        }

        private static Color Rgb(int r, int g, int b)
        {
            // Scales each byte into the 0 to 1 range, for example 0xFF gives 255/255 = 1 and 0x80
            // gives 128/255, about 0.502; alpha is always 1, fully opaque.
            return new Color(r / 255f, g / 255f, b / 255f, 1f);
        }
    }
}
