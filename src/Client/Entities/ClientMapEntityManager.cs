/*
 * Client-side map entity manager. Add looks up the blueprint for the state's blueprint id, builds
 * a client entity from it with the Zenject container, then registers and initializes it in that
 * order.
 */
using Fennelia.Sound;

using SongsOfConquest.Common.Entities;

using Zenject;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Client.Entities
{
    public class ClientMapEntityManager : AbstractMapEntityManager, IClientMapEntityManager
    {
        public ClientMapEntityManager(IMapEntityManifest manifest, DiContainer container) : base(manifest, container)
        {
        }

        public override void Add(IMapEntityState state)
        {
            var entity = Manifest.GetBlueprint(state.BlueprintId).CreateClientEntity(state, Container);
            AddEntity(state, entity);
            InitializeEntity(entity);
        }
    }
}
