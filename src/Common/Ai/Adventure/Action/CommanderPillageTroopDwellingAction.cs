/*
 * Pooled AI action that has a commander pillage a troop dwelling by sending an empty interaction
 * result for the ITroopDwellingComponent. Reinitialize fetches the valid interaction positions of
 * the dwelling's entity. CanExecute needs the dwelling not yet pillaged and the command layer to
 * accept the interaction at one of those positions. Execute sends the interaction from the first
 * position next to the commander.
 */
using System.Linq;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;
using Async = Fennelia.Utilities.Async;

namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    public class CommanderPillageTroopDwellingAction : AbstractPoolableAdventureAction, IReinitializable<ICommanderState, ITroopDwellingComponent>
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;

        private ICommanderState _commander;
        private ITroopDwellingComponent _pillagedComponent;
        private System.Collections.Generic.IEnumerable<Vector2Int> _validInteractionPositions;

        public override int InitialPoolCount => 2;

        public void Reinitialize(ICommanderState commander, ITroopDwellingComponent pillagedComponent)
        {
            _commander = commander;
            _pillagedComponent = pillagedComponent;
            _validInteractionPositions = _adventureFacade.GetValidInteractionPositions(_pillagedComponent.MapEntity, _commander);
        }

        /// <summary>
        /// The two members use different tests. CanExecute asks the command layer whether any
        /// position is acceptable, while Execute chooses by plain AreNeighbors, so the position
        /// sent need not be the one that passed here.
        /// </summary>
        public override bool CanExecute =>
             !_pillagedComponent.IsPillaged &&
             _validInteractionPositions.Any(p => _adventureFacade.Commands.CanSendInteractionResult(_commander.Id, p, typeof(ITroopDwellingComponent), new EmptyMapEntityResult()));

        public override Async Execute()
        {
            if (_validInteractionPositions.Any(p => _adventureFacade.Level.AreNeighbors(p, _commander.Position)))
            {
                var interactionPoint = _validInteractionPositions.First(p => _adventureFacade.Level.AreNeighbors(p, _commander.Position));
                _adventureFacade.Commands.SendInteractionResult(_commander.Id, interactionPoint, typeof(ITroopDwellingComponent), new EmptyMapEntityResult());
            }
            else
            {
                // Logged when no interaction position neighbours the commander. Nothing is sent,
                // and a completed Async is still returned.
                UnityEngine.Debug.LogError($"{GetType()} was executed but there's no valid interaction point");
            }
            return Async.MakePrecompleted();
        }

        public override void Reset()
        {
            base.Reset();
            _commander = null;
            _pillagedComponent = null;
            _validInteractionPositions = null;
        }
    }
}
