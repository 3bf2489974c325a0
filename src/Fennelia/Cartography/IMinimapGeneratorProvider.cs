using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Cartography
{
    /// <summary>
    /// What the minimap generator reads: one MinimapTile per map point and the colours for themes
    /// and custom types.
    /// </summary>
    public interface IMinimapGeneratorProvider
    {
        int themeCount { get; }
        Texture2D GetThemeTexture(int theme);
        MinimapTile GetTile(int2 point);
        int customTypeCount { get; }
        Color GetCustomTypeColor(int index);
    }
}
