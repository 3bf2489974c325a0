/*
 * Pooled AI action that repairs a pillaged troop dwelling from where the commander stands.
 * Reinitialize picks the first calculated interaction point of the dwelling's interactable
 * component that neighbours the commander's current position. CanExecute requires the dwelling to
 * be pillaged, such a point to exist and the command layer to accept an empty interaction result
 * there. Execute sends that result.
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
    public class CommanderRepairTroopDwellingAction : AbstractPoolableAdventureAction, IReinitializable<ICommanderState, ITroopDwellingComponent>
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;

        private ICommanderState _commander;
        private ITroopDwellingComponent _pillagedComponent;
        /// <summary>
        /// Chosen once in Reinitialize from the commander's position at that moment. It is null
        /// when the entity has no IInteractableComponent or when no interaction point is adjacent.
        /// </summary>
        private Vector2Int? _arbitraryNeighbour;

        public override int InitialPoolCount => 4;

        public void Reinitialize(ICommanderState commander, ITroopDwellingComponent pillagedComponent)
        {
            _commander = commander;
            _pillagedComponent = pillagedComponent;

            if (_pillagedComponent.MapEntity.TryGetComponent<IInteractableComponent>(out var interactableComponent))
            {
                if (interactableComponent.CalculatedInteractionPoints.Any(cip => _adventureFacade.Level.AreNeighbors(cip, _commander.Position)))
                {
                    _arbitraryNeighbour = interactableComponent.CalculatedInteractionPoints.First(cip => _adventureFacade.Level.AreNeighbors(cip, _commander.Position));
                    return;
                }
            }


            // Cleared here so a failed lookup does not keep a point left over from an earlier use.
            _arbitraryNeighbour = null;
        }

        public override bool CanExecute =>
             _pillagedComponent.IsPillaged &&
             _arbitraryNeighbour != null &&
             _adventureFacade.Commands.CanSendInteractionResult(_commander.Id, _arbitraryNeighbour.Value, typeof(ITroopDwellingComponent), new EmptyMapEntityResult());

        public override Async Execute()
        {
            if (_arbitraryNeighbour != null)
            {
                _adventureFacade.Commands.SendInteractionResult(_commander.Id, _arbitraryNeighbour.Value, typeof(ITroopDwellingComponent), new EmptyMapEntityResult());
            }
            else
            {
                // Reached only when no adjacent point was found. Nothing is sent.
                UnityEngine.Debug.LogError($"{GetType()} was executed but there's no valid interaction point");
            }
            return Async.MakePrecompleted();
        }

        public override void Reset()
        {
            base.Reset();
            _commander = null;
            _pillagedComponent = null;
        }
    }
}
