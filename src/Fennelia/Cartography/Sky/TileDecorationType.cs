namespace Fennelia.Cartography.Sky
{
    /// <summary>
    /// Decoration index within a theme; 0 is no decoration.
    /// </summary>
    public enum TileDecorationType
    {
        AridTrees = 1,
        TemperateTrees = 2,
        Mountains = 3,
        Blockers = 4,
        Lights = 5,
        Walls = 6,
        Deforestation = 7,
        Farmland = 8,
        Blockers2 = 9,
        Blockers3 = 10,
        Blockers4 = 11
    }
}
