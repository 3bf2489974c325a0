namespace SongsOfConquest.Addons
{
    /// <summary>
    /// Tells which purchasable add-ons the local user owns.
    /// </summary>
    public interface IAddonManager
    {
        /// <summary>
        /// True only when every add-on in the given flag set is owned.
        /// </summary>
        bool OwnsAddons(Addon addons);
    }
}
