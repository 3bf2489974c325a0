/*
 * Server side of build-site holders. When the entity's level changes, it creates the child
 * entities the blueprint defines for the new level. It listens to the level component between
 * Initialize and Dispose and sends creation requests through the server command processor,
 * skipping tiles that are already occupied.
 */
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking.Commands;
using Fennelia.Networking;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;

using UnityEngine;
using SongsOfConquest.LevelEditor;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ServerHasBuildSitesComponent : CommonHasBuildSitesComponent, IServerMapEntityComponent
    {
        #region FIELDS

        private IServerAdventureFacade _adventureFacade;
        private IServerCommandProcessor _commandProcessor;

        #endregion FIELDS

        #region CONSTRUCTOR

        /// <summary>
        /// Dependencies are passed through the constructor rather than by field injection.
        /// </summary>
        public ServerHasBuildSitesComponent(IServerAdventureFacade adventureFacade, IServerCommandProcessor commandProcessor)
        {
            _adventureFacade = adventureFacade;
            _commandProcessor = commandProcessor;
        }

        #endregion CONSTRUCTOR

        #region PUBLIC METHODS  

        /// <summary>
        /// Without a level component no handler is attached, and this component never creates
        /// children.
        /// </summary>
        public override void Initialize()
        {
            if (Entity.TryGetComponent(out ILevelComponent levelComponent))
            {
                levelComponent.OnLevelSet += HandleLevelChanged;
            }
        }

        public override void Dispose()
        {
            if (Entity.TryGetComponent(out ILevelComponent levelComponent))
            {
                levelComponent.OnLevelSet -= HandleLevelChanged;
            }
        }

        #endregion PUBLIC METHODS

        /// <summary>
        /// Child formats are fetched for this blueprint, position and new level. A tile that
        /// already holds an entity, as looked up for the owning team, is skipped, so repeated level
        /// events neither duplicate children nor replace existing buildings. Each missing child is
        /// created through a server request that carries this entity's id.
        /// </summary>
        private void HandleLevelChanged(int oldLevel, int newLevel)
        {
            var childEntityFormats = _adventureFacade.MapEntities.GetChildEntityFormats(
                Entity.BlueprintId, Entity.Position, newLevel);

            foreach (var childMapEntityFormat in childEntityFormats)
            {
                // Format coordinates are floats, and the casts truncate toward zero, so 3.7
                // becomes 3.
                var childEntityPosition = new Vector2Int(
                    (int)childMapEntityFormat.X,
                    (int)childMapEntityFormat.Y);

                var entityAtPosition =
                    _adventureFacade.MapEntities.GetAt(
                        _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id),
                        childEntityPosition);

                if (entityAtPosition == null)
                {
                    var command = new CreateAdventureMapEntityCommand.Request(
                        childMapEntityFormat.Id,
                        childEntityPosition,
                        Entity.Id);
                    _commandProcessor.ProcessServerRequest(command);
                }
            }
        }

        #region PUBLIC METHODS  

        /// <summary>
        /// Interaction and trigger results are ignored by this component.
        /// </summary>
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {

        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {

        }

        #endregion PUBLIC METHODS
    }
}
