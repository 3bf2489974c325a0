/*
 * Serializable per-troop battle record held in the army's troops array: unit name and upgrade as
 * strings from their enum types, starting size, move and ability counts, and two damage records.
 */
namespace Analytics
{
    using System;

    [Serializable]
    public struct BattleAnalyticsTroop
    {
        [AnalyticsInfo(typeof(SongsOfConquest.ArleonUnitTypes))]
        [AnalyticsComment("The name of this troop")]
	    public string name;

        [AnalyticsInfo(typeof(SongsOfConquest.Common.TroopUpgradeType))]
        [AnalyticsComment("The upgrade type of this troop")]
	    public string upgrade;
	    
        [AnalyticsInfo(25)]
        [AnalyticsComment("The size of this troop before the battle started")]
        public int initial_size;
        
        [AnalyticsInfo(18)]
        [AnalyticsComment("The total number of moves this troop have stepped throughout the battle")]
		public int moves;

		[AnalyticsInfo(4)]
        [AnalyticsComment("The total number of times this troop have used its ability")]
		public int ability_uses;
        
        /// <summary>
        /// Both damage fields use the same struct; each keeps amount, count and kills for its own
        /// direction.
        /// </summary>
        [AnalyticsComment("A container for the damage this troop have received during this battle")]
        public BattleAnalyticsTroopDamage damage_taken;
        
        [AnalyticsComment("A container for the damage this troop have inflicted on others during this battle")]
		public BattleAnalyticsTroopDamage damage_inflicted;
    }
}
