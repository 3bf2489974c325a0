/*
 * Pooled AI action that has a commander interact with a map entity by sending an interaction
 * result for a position next to the commander. Reinitialize stores the commander, entity, result
 * and component type and fetches the entity's valid interaction positions from the adventure
 * facade. CanExecute needs the entity to accept the commander and needs one of those positions to
 * neighbour the commander with a valid elevation difference. Execute sends the result for the
 * first such position it finds.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Entities;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities; //  For Async type
using Fennelia.Pathfinding;

namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    public class CommanderInteractAction : AbstractPoolableAdventureAction, IReinitializable<ICommanderState, IMapEntity, IMapEntityResult, Type>
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;

        private ICommanderState _commander;
        private IMapEntity _entityToInteract;
        private IMapEntityResult _result;
        private Type _componentType;
        /// <summary>
        /// Filled once in Reinitialize. CanExecute and Execute both scan it in order with the same
        /// IsValidNeighbour test.
        /// </summary>
        private IEnumerable<Vector2Int> _validInteractionPositions;

        public override int InitialPoolCount => 128;

        public void Reinitialize(ICommanderState commander, IMapEntity entityToInteract, IMapEntityResult result, Type componentType)
        {
            _commander = commander;
            _entityToInteract = entityToInteract;
            _result = result;
            _componentType = componentType;
            _validInteractionPositions = _adventureFacade.GetValidInteractionPositions(_entityToInteract, _commander);
        }

        public override void Reset()
        {
            base.Reset();
            _commander = null;
            _entityToInteract = null;
            _result = null;
            _componentType = null;
            _validInteractionPositions = null;
        }

        public override bool CanExecute => _entityToInteract.CanInteract(_commander.Id) && HasValidNeighbour();

        private bool HasValidNeighbour()
        {
            foreach (var validInteractionPosition in _validInteractionPositions)
            {
                if (IsValidNeighbour(validInteractionPosition))
                {
                    return true;
                }
            }

            return false;
        }

        public override Async Execute()
        {
            foreach (var validInteractionPosition in _validInteractionPositions)
            {
                if (IsValidNeighbour(validInteractionPosition))
                {
                    _adventureFacade.Commands.SendInteractionResult(_commander.Id, validInteractionPosition, _componentType, _result);
                    return Async.MakePrecompleted();
                }
            }

            // Reached only when no position passes IsValidNeighbour, that is, Execute was called
            // while HasValidNeighbour would return false. It logs and still returns a completed
            // Async without sending anything.
            UnityEngine.Debug.LogError($"{nameof(CommanderInteractAction)} was executed but there's no valid interaction point");
            return Async.MakePrecompleted();
        }

        /// <summary>
        /// Adjacency is checked against the commander's position at call time, not the position it
        /// had at Reinitialize.
        /// </summary>
        private bool IsValidNeighbour(Vector2Int neighbour)
        {
            return _adventureFacade.Level.AreNeighboursWithValidElevationDifference(neighbour, _commander.Position);
        }
    }
}
