/*
 * Names the tutorial tips by fixed numbers from 0 to 14, each distinct.
 */
namespace SongsOfConquest
{
    /// <summary>
    /// Identifies a tutorial tip.
    /// </summary>
    public enum TutorialType
    {
        AdventureRightClickTip = 0,
        AdventureSelectNewTerritoryWarning = 1,
        CameraAdventureChallengeHotKeyTip = 2,
        CommanderDefeated = 3,
        HostMultiplayerEnterOthersTurn = 4,
        HumanAdventureGamepady = 5,
        HumanTurnBasedActions = 6,
        NetworkingSimTurns = 7,
        RearrangeArtifact = 8,
        RemoveCommanderFromBuilding = 9,
        SettlementFirstConquest = 10,
        UnclaimedTown = 11,
        WorldMapClickTile = 12,
        /// <summary>
        /// ZoC and Zoc differ only in letter case and are separate tips with different numbers.
        /// </summary>
        ZoC = 13,
        Zoc = 14,
    }
}
