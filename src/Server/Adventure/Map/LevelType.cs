namespace SongsOfConquest.Server.Adventure.Map.Provider
{
    /// <summary>
    /// Members without explicit values count up from 0: Adventure is 0, Battle 1, Campaign 2. The
    /// others have fixed numbers, so moving a member does not change its value.
    /// </summary>
    public enum LevelType
    {
        Adventure,

        /// <summary>
        /// Legacy Battle maps: any <see cref="MapFormat"/> assigned this value as <see cref="MapFormat.MapLevelType"/>
        /// will be converted to <see cref="Battle_Plains"/> for compatibility reasons.
        /// </summary>
        Battle,

        Campaign,
        BattleTownSiege = 10,
        BattleTownSiege_Walls = 13,
        BattleSmallSettlementSiege = 11,
        BattleLargeSettlementSiege = 14,
        BattleCampaign = 12,

        /// <summary>
        /// Sieges of a border fortification, without and with walls.
        /// </summary>
        BorderSiege = 15,
        BorderSiege_Walls = 16,

        // Other names of the siege types. In this order ToString (the level folder) still gives the names above.
        SmallTown = BattleTownSiege,
        MediumFortPillars = BattleLargeSettlementSiege,
        SmallTownWalled = BattleTownSiege_Walls,
        SmallTower = BattleSmallSettlementSiege,

        Battle_Plains = 50,
        Battle_Woods = 51,
        Battle_Hills = 52,
        Battle_Water = 53,
        Battle_Walls = 54,
    }
}
