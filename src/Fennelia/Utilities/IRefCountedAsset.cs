namespace Fennelia.Utilities
{
    /// <summary>A loaded asset shared by its users; it is released when the last user lets go.</summary>
    public interface IRefCountedAsset<out T>
    {
        T Asset { get; }

        /// <summary>Removes a user; the asset is unloaded when none is left.</summary>
        void Release();
    }
}
