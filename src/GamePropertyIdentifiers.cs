/*
 * String keys for game properties: lobby teams, map, quick battle mode and resource multiplier.
 */
namespace SongsOfConquest
{
    public static class GamePropertyIdentifiers
    {
        public const string LobbyTeams = "LobbyTeams";
        public const string Map = "Map";

        public const string QuickBattleMode = "QuickBattleMode";
        public const string ResourceMultiplier = "ResourceMultiplier";
    }
}
