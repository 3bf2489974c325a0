/*
 * One team slot: its fixed id, display name, colour, computer control and the client playing it.
 * The setters are internal, so code outside this assembly can only read them.
 */
namespace Fennelia.Networking
{
    /// <summary>
    /// One network team slot. Only the team managers change it.
    /// </summary>
    public class NetworkTeam : ITeam
    {
        public const int NoClient = -1;

        public int TeamID { get; }
        public string Name { get; internal set; }
        public int Color { get; internal set; }
        public bool IsComputerControlled { get; internal set; }
        public int Client { get; internal set; } = NoClient;

        public bool HasClient => Client != NoClient;

        public NetworkTeam(int teamId, string name, int color)
        {
            TeamID = teamId;
            Name = name;
            Color = color;
        }

        /// <summary>
        /// HasClient is checked first, so passing NoClient (-1) never matches a free slot, even
        /// though Client then equals -1.
        /// </summary>
        public bool ControlledByClient(int clientId)
        {
            return HasClient && Client == clientId;
        }

        public override string ToString()
        {
            return $"Team {TeamID} ({Name}), client {Client}, computer {IsComputerControlled}";
        }
    }
}
