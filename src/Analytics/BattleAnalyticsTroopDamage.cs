/*
 * Damage counters for one direction of a troop's fighting; the troop record holds one instance for
 * damage taken and one for damage inflicted.
 */
namespace Analytics
{
    using System;

    [Serializable]
    public struct BattleAnalyticsTroopDamage
    {
	    [AnalyticsInfo(4)]
	    [AnalyticsComment("The total amount of damage dealt by this troop during the battle")]
	    public int amount;
	    
	    [AnalyticsInfo(4)]
	    [AnalyticsComment("The total number of times this troop dealt damage during the battle")]
		public int count;
	    
	    [AnalyticsInfo(4)]
	    [AnalyticsComment("The total amount of kills this troop was responsible for during the battle")]
        public int kills;
    }
}
