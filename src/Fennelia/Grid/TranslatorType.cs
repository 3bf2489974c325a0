namespace Fennelia.Grid
{
    /// <summary>
    /// Layout of a map grid. Square maps connect each tile to its eight surrounding tiles; Flat maps
    /// are hex grids in offset rows, where every odd row is shifted half a tile towards +x and
    /// holds one tile fewer.
    /// </summary>
    public enum TranslatorType
    {
        Square = 0,
        Flat = 1
    }
}
