namespace Fennelia.Selection
{
    /// <summary>
    /// Supplies the outline look used for a context.
    /// </summary>
    public interface IOutlineUpdaterProvider
    {
    }
}
