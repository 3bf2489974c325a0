/*
 * Read-only cartography data: settings, sky settings, themes by index, effect, bridge and
 * standalone decoration brushes, custom types, brush counts, and whether a value type at a byte
 * index blocks.
 */
using SongsOfConquest.Common.Map;
using Fennelia.Cartography.Sky;
using Fennelia.Utilities;
using UnityEngine;

namespace Fennelia.Cartography
{
    public interface ICartographyManifest
    {
        CartographySettings Settings { get; }
        SkySettings SkySettings { get; }
        IThemeManifest[] AllThemes { get; }
        IThemeManifest GetTheme(int index);
        int effectBrushCount { get; }
        BrushSet GetEffectBrush(int index);
        int decorationBrushesCount { get; }
        int roadBrushesCount { get; }
        int standaloneDecorationBrushesCount { get; }
        BrushSet GetStandaloneDecorationBrush(int index);
        BrushSet GetBridgeBrush(int index);
        ThemeManifest.TypeManifest GetCustomType(int index);
        bool GetIsBlocking(CartographyValueType valueType, byte index);
    }
}
