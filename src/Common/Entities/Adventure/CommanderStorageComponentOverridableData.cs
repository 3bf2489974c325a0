/*
 * Serialized storage slot state: the stored commander's id, or -1 when empty.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class CommanderStorageComponentOverridableData : IMapEntityComponentOverridableData
    {
        public int StoredCommanderId = -1;
    }
}
