namespace Fennelia.Networking.Games
{
    /// <summary>
    /// Settings of a hosted game shared with every player: fixed ones as members, the rest as
    /// named values.
    /// </summary>
    public interface IGameProperties
    {
        string gameId { get; }

        int maxPlayers { get; set; }

        bool isInviteOnly { get; set; }

        int averageEloRating { get; set; }

        /// <summary>The named value, or default(T) when it is not set or has another type.</summary>
        T Get<T>(string key);

        void Set<T>(string key, T value);
    }
}
