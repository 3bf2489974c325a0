namespace Fennelia.Networking
{
    /// <summary>
    /// A raw message sent outside the command framework, for example turn timer updates.
    /// </summary>
    public class NetworkMessage
    {
        /// <summary>What the message is about.</summary>
        public readonly string Type;

        /// <summary>Key under which receivers keep only the newest message of this kind.</summary>
        public readonly string Key;

        public readonly byte[] Data;

        public readonly bool Compress;

        public NetworkMessage(string type, string key, byte[] data, bool compress)
        {
            Type = type;
            Key = key;
            Data = data ?? new byte[0];
            Compress = compress;
        }
    }
}
