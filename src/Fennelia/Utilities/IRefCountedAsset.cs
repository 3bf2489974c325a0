namespace Fennelia.Utilities
{
    /// <summary>A loaded asset shared by its users; it is released when the last user lets go.</summary>
    public interface IRefCountedAsset<out T>
    {
    }
}
