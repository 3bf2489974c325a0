/*
 * Wraps reviving a commander as a poolable AI adventure action. Reinitialize stores the commander
 * and map entity. Both CanExecute and Execute look up the spawn point for that entity and the
 * commander's team before asking for, or issuing, the revive command.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    public class ReviveCommanderAction : AbstractPoolableAdventureAction, IReinitializable<ICommanderState,
        Entities.IMapEntity>
    {
        [Inject]
        private ICommonAdventureFacade _adventureFacade;

        private ICommanderState _commander;
        private Entities.IMapEntity _mapEntity;

        public override int InitialPoolCount => 3;

        public override bool CanExecute => _adventureFacade.Commands.CanReviveCommander(_commander.Id,
            _adventureFacade.Level.TryGetSpawnPointForMapEntity(_mapEntity.Id, _commander.TeamId)).success;

        public void Reinitialize(ICommanderState commander, Entities.IMapEntity mapEntity)
        {
            _commander = commander;
            _mapEntity = mapEntity;
        }

        public override Async Execute()
        {
            _adventureFacade.Commands.ReviveCommander(_commander.Id,
                _adventureFacade.Level.TryGetSpawnPointForMapEntity(_mapEntity.Id, _commander.TeamId));
            // The revive is issued synchronously, so the returned Async is already complete.
            return Async.MakePrecompleted();
        }

        public override void Reset()
        {
            base.Reset();
            _commander = null;
            _mapEntity = null;
        }
    }
}
