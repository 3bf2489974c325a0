/*
 * Classifies commander usage types: Playable and Campaign count as playable and have a working
 * essence wallet, AsMapEntity and AsFake are temporary, and any other value is neither.
 */
namespace SongsOfConquest
{
    public static class CommanderUsageTypeExtensions
    {
        public static bool IsPlayable(this CommanderUsageType type)
        {
            return type == CommanderUsageType.Playable || type == CommanderUsageType.Campaign;
        }

        public static bool IsTemporary(this CommanderUsageType type)
        {
            return type == CommanderUsageType.AsMapEntity || type == CommanderUsageType.AsFake;
        }

        public static bool HasFunctioningEssenceWallet(this CommanderUsageType type)
        {
            return IsPlayable(type);
        }
    }
}
