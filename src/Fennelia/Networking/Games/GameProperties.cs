/*
 * Holds the local game's fixed properties alongside a dictionary of named values of any type.
 */
using System.Collections.Generic;

namespace Fennelia.Networking.Games
{
    /// <summary>
    /// Properties of the local game.
    /// </summary>
    public class GameProperties : IGameProperties
    {
        /// <summary>
        /// Values are stored as object and their type is checked only when Get reads them.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public string gameId { get; }

        public int maxPlayers { get; set; }

        public bool isInviteOnly { get; set; } = true;

        public int averageEloRating { get; set; }

        public GameProperties(string gameId, int maxPlayers)
        {
            this.gameId = gameId;
            this.maxPlayers = maxPlayers;
        }

        public T Get<T>(string key)
        {
            // A null key, a missing key and a value of another type all return default(T); after
            // Set("x", 5), Get<string>("x") is null.
            return key != null && _values.TryGetValue(key, out object value) && value is T typed ? typed : default;
        }

        public void Set<T>(string key, T value)
        {
            // An existing key is overwritten, and a null key makes Dictionary throw
            // ArgumentNullException.
            _values[key] = value;
        }
    }
}
