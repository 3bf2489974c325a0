/*
 * Adapts the adventure entity manager and adventure state to the map entity provider contract.
 * Lookups by id and listing of all entities pass straight to the entity manager, while new ids are
 * drawn from the adventure state.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// The live adventure map entities as the map entity cache and the criteria checkers read them.
    /// </summary>
    public class AdventureMapEntityProvider : IMapEntityProvider
    {
        private readonly ICommonMapEntityManager _entityManager;
        private readonly IAdventureState _adventureState;

        public AdventureMapEntityProvider(ICommonMapEntityManager entityManager, IAdventureState adventureState)
        {
            _entityManager = entityManager;
            _adventureState = adventureState;
        }

        public IMapEntity Get(int id)
        {
            return _entityManager.Get(id);
        }

        public IEnumerable<IMapEntity> GetAll()
        {
            return _entityManager.GetAll();
        }

        /// <summary>
        /// Ids come from the adventure state, not from the entity manager that stores the entities.
        /// </summary>
        public int GenerateUniqueId()
        {
            return _adventureState.GenerateUniqueId();
        }
    }
}
