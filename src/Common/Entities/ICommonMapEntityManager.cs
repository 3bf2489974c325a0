/*
 * Declares shared map entity storage keyed by integer id. States are added, and entities are
 * removed, checked or fetched, including as AI entities. Entities can be listed all together, by
 * category or as children of a parent, with blueprint lookup by ushort id and Clear.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.Entities
{
    public interface ICommonMapEntityManager
    {
        void Add(IMapEntityState state);

        void Remove(int id);

        bool Exists(int id);

        IMapEntity Get(int id);

        IAIMapEntity GetAI(int id);

        IEnumerable<IMapEntity> GetAll();

        IEnumerable<IMapEntity> GetAllWithinCategory(MapEntityCategory category);

        void Clear();

        IMapEntityBlueprint GetBlueprint(ushort blueprintId);

        IEnumerable<IMapEntity> GetChildrenOfParent(int id);
    }
}
