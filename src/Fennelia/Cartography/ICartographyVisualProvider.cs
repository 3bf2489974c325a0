namespace Fennelia.Cartography
{
    /// <summary>
    /// A cartography provider that also hands out the brushes drawn for each tile layer.
    /// </summary>
    public interface ICartographyVisualProvider : ICartographyProvider
    {
        int TypesPerThemeCount { get; }

        TileBrush[] GetTypeTileBrushes(byte theme, byte type);
        ChunkBrush[] GetTypeChunkBrushes(byte theme, byte type);
        WorldBrush[] GetTypeWorldBrushes(byte theme, byte type);

        TileBrush[] GetCustomTypeTileBrushes(byte customType);
        ChunkBrush[] GetCustomTypeChunkBrushes(byte customType);
        WorldBrush[] GetCustomTypeWorldBrushes(byte customType);

        TileBrush[] GetDecorationTileBrushes(byte theme, byte type, byte decoration);
        ChunkBrush[] GetDecorationChunkBrushes(byte theme, byte type, byte decoration);
        WorldBrush[] GetDecorationWorldBrushes(byte theme, byte type, byte decoration);

        TileBrush[] GetEffectTileBrushes(byte effect);
        ChunkBrush[] GetEffectChunkBrushes(byte effect);
        WorldBrush[] GetEffectWorldBrushes(byte effect);

        TileBrush[] GetBridgeTileBrushes(byte bridge);

        TileBrush[] GetWaterTileBrushes(byte theme, byte water);
        ChunkBrush[] GetWaterChunkBrushes(byte theme, byte water);
        WorldBrush[] GetWaterWorldBrushes(byte theme, byte water);

        TileBrush[] GetStandaloneDecorationTileBrushes(byte decoration);
        ChunkBrush[] GetStandaloneDecorationChunkBrushes(byte decoration);
        WorldBrush[] GetStandaloneDecorationWorldBrushes(byte decoration);

        ChunkBrush[] GetPermanentChunkBrushes();
        WorldBrush[] GetPermanentWorldBrushes();

        ChunkBrush[] GetThemeChunkBrushes(byte theme);
        WorldBrush[] GetThemeWorldBrushes(byte theme);
    }
}
