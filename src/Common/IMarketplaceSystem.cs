/*
 * Resource conversion at marketplaces, scoped by marketplace kind and team.
 */
using System;
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Common
{
    public interface IMarketplaceSystem
    {
        bool CanConvert(MarketplaceType type, int teamId, ResourceType from, ResourceType to);
        /// <summary>
        /// Returns the resource pair together with the cost and the gain for the requested amount.
        /// </summary>
        MarketplaceConversionResult GetConversionRate(MarketplaceType type, int teamId, ResourceType from, ResourceType to, int amount);
    
        int GetOwnedMarketPlaces(int teamId);
    }

    /// <summary>
    /// A marketplace is either owned by a player or standalone.
    /// </summary>
    public enum MarketplaceType
    {
        PlayerOwned,
        Standalone
    }

    /// <summary>
    /// Serializable, so a conversion quote can be stored with Unity data.
    /// </summary>
    [Serializable]
    public struct MarketplaceConversionResult
    {
        public ResourceType from;
        public ResourceType to;
        public int cost;
        public int gain;
    }
}
