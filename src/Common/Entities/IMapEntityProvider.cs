/*
 * Unique-id provider that also returns map entities by id, or all of them.
 */
using System.Collections.Generic;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Entities
{
    public interface IMapEntityProvider : IUniqueIdProvider
    {
        IMapEntity Get(int id);

        IEnumerable<IMapEntity> GetAll();
    }
}
