namespace Fennelia.Grid
{
    /// <summary>
    /// Layout of a map grid: Square (eight neighbours) or Flat (a hex grid in offset rows).
    /// </summary>
    public enum TranslatorType
    {
        Square = 0,
        Flat = 1
    }
}
