/*
 * Pooled AI action that repairs a pillaged building by reusing an interaction action the entity
 * itself offers. Reinitialize gets the entity's IAIMapEntity component and keeps the first of its
 * interaction actions for this commander whose runtime type is exactly CommanderInteractAction.
 * CanExecute and Execute delegate to that action, and CanExecute also requires the entity to be
 * pillaged.
 */
namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    using Entities;
    using Entities.Adventure;
    using Gamestate;
    using Map;
    using UnityEngine;
    using Zenject;
    using Async = Fennelia.Utilities.Async;

    public class CommanderRepairBuildingAction : AbstractPoolableAdventureAction, IReinitializable<ICommanderState, IMapEntity>
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;

        private ICommanderState _commander;
        private CommanderInteractAction _action;
        private IMapEntity _entityToRepair;

        public override int InitialPoolCount => 4;

        public override bool CanExecute => _action != null && _action.CanExecute && _entityToRepair.GetIsPillaged();

        public void Reinitialize(ICommanderState commander, IMapEntity entityToRepair)
        {
            _commander = commander;
            _entityToRepair = entityToRepair;

            var mapEntityComponent = _adventureFacade.MapEntities.Get<IAIMapEntity>(entityToRepair.Id);
            if (mapEntityComponent != null)
            {
                foreach (var action in mapEntityComponent.GetInteractionActions(_commander.Id))
                {
                    // The type must match exactly, so a subclass such as CommanderTeleportAction
                    // is skipped.
                    if (action.GetType() == typeof(CommanderInteractAction))
                    {
                        _action = action as CommanderInteractAction;
                        return;
                    }
                }
            }
        }

        public override Async Execute()
        {
            // If no action was found, Execute does nothing and returns a completed Async.
            // CanExecute is false in that case.
            if (_action != null)
            {
                return _action.Execute();
            }
            return Async.MakePrecompleted();
        }

        public override void Reset()
        {
            base.Reset();
            _action = null;
            _commander = null;
            _entityToRepair = null;
        }
    }
}
