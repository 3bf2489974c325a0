namespace Fennelia.Networking
{
    /// <summary>
    /// Validation error codes that interface code reacts to. The values are the codes the
    /// commander revive request fails with (spawn point taken, no room in the team, cannot
    /// afford, revived too soon, revive limit of the map not reached yet).
    /// </summary>
    public static class ErrorCode
    {
        public const byte RevivalSpawnPointsTooClose = 14;
        public const byte CommanderCapExceeded = 15;
        public const byte ResourcesInsufficient = 16;
        public const byte ActionTooSoon = 17;
        public const byte MapActionTooSoon = 19;
    }
}
