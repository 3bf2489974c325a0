using System.Linq;
using JetBrains.Annotations;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    /// <summary>
    /// Base for scripted options that move a commander to one of several interaction points and
    /// then optionally run an act action there. A null action means movement only.
    /// </summary>
    public abstract class ScriptedCommanderMoveAndActOption : PoolableAdventureOption, IReinitializable<ICommanderState, Vector2Int[], IAiAction>, IReinitializable<ICommanderState, Vector2Int, IAiAction>
    {
        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        
        protected CommanderMoveAction MoveAction { get; set; }
        private IAiAction ActAction { get; set; }
        
        protected ICommanderState Commander { get; set; }
        
        private bool MovementOnly => null == ActAction;

        /// <summary>
        /// When true, the move action also takes zone of control over the interaction points into
        /// account. Subclasses that approach a commander's own zone, or a plain point, turn this
        /// off.
        /// </summary>
        protected virtual bool CheckIfZoCCoversInteractionPoints => true;

        public void Reinitialize(ICommanderState commander, Vector2Int position, IAiAction action)
        {
            // A single target position is wrapped as a one-element interaction point array.
            Reinitialize(commander, new Vector2Int[] { position }, action);
        }

        public void Reinitialize(ICommanderState commander, Vector2Int[] possibleInteractionPoints, IAiAction action)
        {
            Commander = commander;
            ActAction = action;
            // A fresh move action is taken from the pool on every reinitialize, so Reset only
            // drops the reference.
            MoveAction = AiPool.Action.Take<CommanderMoveAction>();
            MoveAction.Reinitialize(Commander, possibleInteractionPoints, CheckIfZoCCoversInteractionPoints);
        }

        public override void Reset()
        {
            base.Reset();
            Commander = null;
            MoveAction = null;
            ActAction = null;
        }
        
        protected override void InitConsiderations()
        {
            // A commander set to stand guard is never moved by this option.
            Consider("Stand Guard",
                (input) => input.StandGuard.Get(Commander.Id).IsGuard
                    ? UtilityCalculation.ThrowAway
                    : UtilityCalculation.Indifferent);
            
            // A commander stored in a building is considered only if it can be ejected, because
            // Execute ejects it before moving.
            Consider("Is stored and can eject",
                (input) => Commander.IsStoredInBuilding()
                    ? _adventureFacade.Commands.CanEjectCommander(Commander.StoredBuildingId).success
                        ? UtilityCalculation.Indifferent
                        : UtilityCalculation.ThrowAway
                    : UtilityCalculation.Indifferent);
            
            Consider("Scripted Priority",
                // This AI option should be special. We need the decision making to use one option an look out for a specific interaction point.
                // The nature of the interaction point is know by the parent class, not here.
                // For now we will use this consideration to signal a priority, with minimal computational overhead.
                // When we need the AI to be more expressive we will need this specific implementation to behave differently and
                // be able to know what the point of interaction is.
                // For example provide a consideration list that validates based on the point of interaction instead of the decision input 
                (_) =>
                {
                    var calculation = UtilityCalculation.ThrowAway;
                    // The option stays at scripted priority while already adjacent, even if
                    // movement is impossible, so the act step can still run.
                    if (MoveAction.CanExecute || MoveAction.IsStandingNextTo)
                    {
                        calculation = UtilityCalculation.PriorityScripted;
                    }
                    
                    return calculation;
                });
        }

        public override Async Execute()
        {
            // Ejecting must happen first. A stored commander cannot move or interact from inside
            // the building.
            if (Commander.IsStoredInBuilding())
            {
                _adventureFacade.Commands.EjectCommander(Commander.StoredBuildingId);
            }

            if (MoveAction.CanExecute)
            {
                // An option with an action skips movement when it is already next to the target,
                // so it acts in place. A movement-only option always moves.
                if (MovementOnly || !MoveAction.IsStandingNextTo)
                {
                    BeforeMove();
                    MoveAction.Execute(); 
                    AfterMove();   
                }
            }

            // Adjacency is checked after the move, so an interaction happens only when the move
            // reached a point or the commander started there.
            if (MoveAction.IsStandingNextToAfterExecution)
            {
                BeforeInteract();
                ActAction?.Execute();
                AfterInteract();
            }
            return Async.MakePrecompleted();
        }

        /// <summary>
        /// Called before executing the movement action
        /// and can be overridden by child class implementations
        /// </summary>
        protected virtual void BeforeMove()
        {
        }

        /// <summary>
        /// Called after executing the movement action
        /// and can be overridden by child class implementations
        /// </summary>
        protected virtual void AfterMove()
        {
        }

        /// <summary>
        /// Called before executing the Act action
        /// and can be overridden by child class implementations
        /// </summary>
        protected virtual void BeforeInteract()
        {
        }
        
        /// <summary>
        /// Called after executing the Act action
        /// and can be overridden by child class implementations
        /// </summary>
        protected virtual void AfterInteract()
        {
        }

        /// <summary>
        /// Executable if it can either move or act in place.
        /// </summary>
        public override bool CanExecute => MoveAction.CanExecute || (ActAction?.CanExecute ?? false);
    }
}
