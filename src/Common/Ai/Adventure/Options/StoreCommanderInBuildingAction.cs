/*
 * Stores a commander in a map entity through the adventure facade. CanExecute asks the facade
 * whether the bound pair allows it, and Execute issues the command and completes at once.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class StoreCommanderInBuildingAction : AbstractPoolableAdventureAction,
        IReinitializable<ICommanderState, IMapEntity>
    {
        private ICommonAdventureFacade _adventureFacade;
        private ICommanderState _commander;
        private IMapEntity _mapEntity;
        /// <summary>
        /// Reinitialize must run first: with no commander bound, reading its Id throws.
        /// </summary>
        public override bool CanExecute => _adventureFacade.Commands.CanStoreCommander(_commander.Id, _mapEntity.Id);
        public override int InitialPoolCount => 4;
        
        /// <summary>
        /// The facade comes through the constructor rather than an injected field.
        /// </summary>
        public StoreCommanderInBuildingAction(ICommonAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;
        }
        
        public void Reinitialize(ICommanderState commander, IMapEntity mapEntity)
        {
            _commander = commander;
            _mapEntity = mapEntity;
        }
        
        public override Async Execute()
        {
            _adventureFacade.Commands.StoreCommander(_commander.Id, _mapEntity.Id);
            return Async.MakePrecompleted();
        }
    }
}
