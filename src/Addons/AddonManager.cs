namespace SongsOfConquest.Addons
{
    /// <summary>
    /// Add-on ownership of the local user on the offline platform, which reports no purchases: the
    /// owned set is empty, so every add-on answers "not owned".
    /// </summary>
    public class AddonManager : IAddonManager
    {
        private readonly Addon _ownedAddons = Addon.None;

        public bool OwnsAddons(Addon addons)
        {
            return (_ownedAddons & addons) == addons;
        }
    }
}
