/*
 * Prices resource trades at a team's marketplaces, where one side of every trade must be gold and
 * the rate depends on how many marketplaces the team can use. CanConvert checks both conditions
 * without throwing. GetConversionRate runs the throwing variants of the same checks, then scales a
 * per-unit rate by the amount.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common
{
    public class MarketplaceSystem : IMarketplaceSystem
    {
        private readonly ICommonAdventureFacade _adventureFacade;

        public MarketplaceSystem(ICommonAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;
        }

        /// <summary>
        /// Returns false instead of throwing for a non-gold pair or for no marketplaces, but equal
        /// resources still throw.
        /// </summary>
        public bool CanConvert(MarketplaceType type, int teamId, ResourceType from, ResourceType to)
        {
            return CanConvert(from, to, false) && GetMarketplaceCount(type, teamId, false) > 0;
        }
        
        public MarketplaceConversionResult GetConversionRate(MarketplaceType type, int teamId, ResourceType from, ResourceType to, int amount)
        {
            // The result is ignored; the call serves only to throw on an invalid pair.
            CanConvert(from, to, true);
            var count = GetMarketplaceCount(type, teamId, true);
            // Buying with gold uses the target's purchase rate, and selling uses the source's sell
            // rate, both given the marketplace count.
            var cost = from == ResourceType.Gold
                ? GetPurchaseConversion(to, count)
                : GetSellConversion(from, count);

            cost *= amount;
            
            // Gold is the side scaled by the rate. When buying, cost is rate times amount and gain
            // is amount. When selling, for example 5 units at a rate of 10, cost is 5 and gain is
            // 50.
            var payload = new MarketplaceConversionResult()
            {
                from = from,
                to = to,
                cost = from == ResourceType.Gold ? cost : amount,
                gain = from == ResourceType.Gold ? amount : cost
            };

            return payload;
        }

        /// <summary>
        /// PlayerOwned gets no fallback, so this can return 0.
        /// </summary>
        public int GetOwnedMarketPlaces(int teamId)
        {
            return GetMarketplaceCount(MarketplaceType.PlayerOwned, teamId, false);
        }

        private int GetMarketplaceCount(MarketplaceType type, int teamId, bool throwExceptions)
        {
            // Counts owned marketplace entities that are neither pillaged nor under siege. A team
            // whose settings start it with a marketplace gets one more, and a missing team adds
            // nothing.
            var count = _adventureFacade.MapEntities.GetAllOwnedEntitiesWithComponent<IMarketplaceComponent>(teamId)
                .Count(x => !x.GetIsPillaged()
                            && !x.GetIsUnderSiege(_adventureFacade));

            var team = _adventureFacade.Teams.Get(teamId);
            
            if (team != null && team.PlayerSettings.StartWithMarketplace)
            {
                count++;
            }

            // Standalone lookups never report zero; they fall back to one marketplace.
            if (count <= 0 &&type == MarketplaceType.Standalone)
            {
                count = 1;
            }
            
            if (count <= 0 & throwExceptions)
            {
                throw new InvalidOperationException(
                    $"Team {teamId} does not have any marketplaces, making this operation invalid.");
            }

            return count;
        }


        private bool CanConvert(ResourceType from, ResourceType to, bool throwExceptions)
        {
            // Equal resources throw whatever throwExceptions says.
            if (from == to)
            {
                throw new InvalidOperationException("FROM (" + from.ToString() + ") is the same as TO ("+to.ToString()+"). This is not allowed.");
            }

            if ((from != ResourceType.Gold && to != ResourceType.Gold))
            {
                if (throwExceptions)
                {
                    throw new InvalidOperationException("At least one of FROM (" + from.ToString() + ") or TO ("+to.ToString()+") must be gold.");
                }

                return false;
            }

            return true;
        }
        private int GetPurchaseConversion(ResourceType toPurchase, int marketplaceCount)
        {
            return toPurchase.PurchaseConversion(marketplaceCount);
        }

        private int GetSellConversion(ResourceType toSell, int marketplaceCount)
        {
            return toSell.SellConversion(marketplaceCount);
        }
    }
}
