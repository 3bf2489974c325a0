namespace Fennelia.Networking
{
    /// <summary>
    /// Outcome of validating a request: success, or failure with a command-specific error code.
    /// Error code 0 means no specific reason.
    /// </summary>
    public struct ValidationResult
    {
        /// <summary>
        /// Error codes shared by several commands. Command-specific codes start at 10.
        /// </summary>
        public static class Code
        {
            public const byte None = 0;
            public const byte NotYourTeam = 1;
            public const byte AlreadyReady = 2;
            public const byte TeamAlreadyReady = 3;
            public const byte NotHosting = 4;
            public const byte StartingPartySettingCantRandomize = 5;
        }

        /// <summary>
        /// Shared reasons a request about a unit's action can be refused.
        /// </summary>
        public static class ValidationFailReason
        {
            public const byte NotEnoughMovesLeft = 6;
        }

        public readonly bool success;
        public readonly byte errorCode;

        public ValidationResult(bool success)
        {
            this.success = success;
            errorCode = Code.None;
        }

        public ValidationResult(bool success, byte errorCode)
        {
            this.success = success;
            this.errorCode = success ? Code.None : errorCode;
        }

        public override string ToString()
        {
            return success ? "Success" : $"Failed ({errorCode})";
        }
    }
}
