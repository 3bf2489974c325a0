/*
 * Serializable analytics entry for one troop purchase: the troop name as a string from the
 * unit-type enum, and the purchased count.
 */
namespace Analytics
{
    using SongsOfConquest;
    using System;

    [Serializable]
    public struct TroopPurchaseEventEntry
    {
        [AnalyticsInfo(typeof(ArleonUnitTypes))]
        [AnalyticsComment("The name of this troop")]
        public string name;
        
        [AnalyticsInfo(10)]
        [AnalyticsComment("The number of troops that was purchased")]
        public int amount;
    }
}
