namespace Fennelia.Networking
{
    /// <summary>
    /// Validation error codes that interface code reacts to.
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
