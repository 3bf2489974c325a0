// Stand-in for the platform layer's id of a user that is not on any platform network (e.g. a local or unknown player).
using System.Collections.Generic;

namespace Bitwave.Platform
{
    public class OffNetworkUserID : NativeUserID
    {
        /// <summary>Ids made from text that names no network user; the same text gives the same object.</summary>
        public static readonly IdCache InvalidCache = new IdCache();

        public OffNetworkUserID(string value) : base(value)
        {
        }

        public sealed class IdCache
        {
            private readonly Dictionary<string, OffNetworkUserID> _ids = new Dictionary<string, OffNetworkUserID>();

            public OffNetworkUserID Get(string value)
            {
                value ??= string.Empty;
                lock (_ids)
                {
                    if (!_ids.TryGetValue(value, out var id))
                    {
                        id = new OffNetworkUserID(value);
                        _ids.Add(value, id);
                    }
                    return id;
                }
            }
        }
    }
}
