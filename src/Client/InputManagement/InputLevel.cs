namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// The layer an input registration belongs to; a registration at a blocking layer (below
    /// RequestedAction) keeps the layers under it from input.
    /// </summary>
    public enum InputLevel
    {
        Level0 = 0,
        Default = Level0,
        DEFAULT = Level0,
        Normal = Level0,
        Gameplay = Level0,
        AdventureLevel = Level0,
        AdventureMenuTraversal = 1,
        FocusedMenu = 2,
        Other = 3,
        TierFour = 4,
        Popup = 5,
        BattleEnd = 6,
        System = 7,
        RequestedAction = 10,
        Global = 11,
        ApplicationGlobal = 12,
        DebugOverlay = 13,
        HighestPriority = 14,
    }

    public static class InputLevelExtensions
    {
        /// <summary>True for the layers that are never blocked and never block.</summary>
        public static bool IsGlobal(this InputLevel level) => level >= InputLevel.RequestedAction;
    }
}
