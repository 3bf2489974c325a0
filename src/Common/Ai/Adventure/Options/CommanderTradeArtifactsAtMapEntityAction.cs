/*
 * Carries out a planned market trade at a map entity. It sells every chosen artifact and then buys
 * every chosen artifact, each as a separate facade command. Reinitialize binds the commander, the
 * entity and both lists, and Reset clears them so the pooled instance holds no references.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class CommanderTradeArtifactsAtMapEntityAction : AbstractPoolableAdventureAction,
        IReinitializable<ICommanderState, IMapEntity, IEnumerable<IArtifactState>, IEnumerable<IArtifactState>>
    {
        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        
        private ICommanderState _commander;
        private IMapEntity _mapEntity;
        private IEnumerable<IArtifactState> _toSell;
        private IEnumerable<IArtifactState> _toBuy;
        /// <summary>
        /// CanExecute is fixed at true, so nothing is checked before Execute runs.
        /// </summary>
        public override bool CanExecute { get; } = true;
        
        public void Reinitialize(ICommanderState commander, IMapEntity mapEntity, IEnumerable<IArtifactState> toSell,
            IEnumerable<IArtifactState> toBuy)
        {
            _commander = commander;
            _mapEntity = mapEntity;
            _toSell = toSell;
            _toBuy = toBuy;
        }
        
        public override void Reset()
        {
            _commander = null;
            _mapEntity = null;
            _toSell = null;
            _toBuy = null;
        }
        
        public override Async Execute()
        {
            // The sell and buy sequences are enumerated only here, so their contents are read when
            // the action executes, not when Reinitialize is called. Sales are issued before
            // purchases.
            foreach (var artifact in _toSell)
            {
                _adventureFacade.Commands.SellArtifactToMarket(_commander.Id, _mapEntity.Id, artifact.Id);
            }

            foreach (var artifact in _toBuy)
            {
                _adventureFacade.Commands.BuyArtifactFromMarket(_commander.Id, _mapEntity.Id, artifact.Id);
            }
            
            // Both loops run synchronously, so the returned Async is already complete.
            return Async.MakePrecompleted();
        }
    }
}
