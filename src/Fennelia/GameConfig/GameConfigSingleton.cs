namespace Fennelia.GameConfig
{
    /// <summary>
    /// The game config for code that cannot have it injected (value types, static helpers).
    /// Set by the game config when it is created.
    /// </summary>
    public static class GameConfigSingleton
    {
        public static IGameConfig Instance { get; internal set; }

        public static bool HasInstance => Instance != null;
    }
}
