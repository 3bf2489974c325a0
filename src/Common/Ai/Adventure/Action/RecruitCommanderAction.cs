/*
 * Wraps buying a commander as a poolable AI adventure action. Reinitialize stores the team,
 * commander and map entity. CanExecute then asks the adventure commands whether that purchase is
 * allowed, and Execute issues it at the spawn point found for the map entity and team.
 * Reinitialize must run before either of them.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    public class RecruitCommanderAction : AbstractPoolableAdventureAction, IReinitializable<ITeamState, CommanderReference, Entities.IMapEntity>
    {
        [Inject]
        private ICommonAdventureFacade _adventureFacade;

        private Entities.IMapEntity _mapEntity;
        private CommanderReference _commanderReference;
        private ITeamState _team;

        public override int InitialPoolCount => 8;

        public override bool CanExecute => _adventureFacade.Commands.CanBuyCommander(_team.Id, _commanderReference, _mapEntity.Id).success;

        public void Reinitialize(ITeamState team, CommanderReference commander, Entities.IMapEntity mapEntity)
        {
            _team = team;
            _commanderReference = commander;
            _mapEntity = mapEntity;
        }

        public override Async Execute()
        {
            _adventureFacade.Commands.BuyCommander(_team.Id,
                _commanderReference,
                _adventureFacade.Level.TryGetSpawnPointForMapEntity(_mapEntity.Id, _team.Id));
            // The buy command is issued synchronously, so an already completed Async is returned.
            return Async.MakePrecompleted();
        }

        public override void Reset()
        {
            base.Reset();
            // Drops the team and map entity references when the pooled instance is reset.
            _team = null;
            _mapEntity = null;
        }
    }
}
