namespace Fennelia.Cartography
{
    /// <summary>
    /// A cartography provider that also hands out the brushes drawn for each tile layer.
    /// </summary>
    public interface ICartographyVisualProvider : ICartographyProvider
    {
        int TypesPerThemeCount { get; }

        TileBrush[] GetTypeTileBrushes(byte theme, byte type);

        TileBrush[] GetCustomTypeTileBrushes(byte customType);

        TileBrush[] GetDecorationTileBrushes(byte theme, byte type, byte decoration);

        TileBrush[] GetEffectTileBrushes(byte effect);

        TileBrush[] GetBridgeTileBrushes(byte bridge);

        TileBrush[] GetWaterTileBrushes(byte theme, byte water);

        TileBrush[] GetStandaloneDecorationTileBrushes(byte decoration);
    }
}
