/*
 * Plain data holder pairing a parent id with its TroopParentType value.
 */
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Common.Events
{
    public class OnTroopsUpdatedPayload
    {
        public int ParentId;
        public TroopParentType ParentType;
    }
}
