/*
 * Converts a town portal into a pair of linked teleports on the server. When the entity's own
 * teleport component reports that it was used at a location, the portal entity is destroyed. Up to
 * two new entities then replace it: one at the portal's position leading to the tile right of that
 * location, and one on that tile leading back. Initialize subscribes to the teleporter event and
 * Dispose unsubscribes. A flag limits this conversion to the first use after Initialize.
 */
using System.Collections.Generic;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ServerTownPortalComponent : CommonTownPortalComponent, IServerMapEntityComponent
    {
        [Inject] private IServerAdventureFacade _adventureFacade;
        [Inject] private IServerCommandProcessor _commandProcessor;
        [Inject] private IGameConfig _gameConfig;
        /// <summary>
        /// Set to true in Initialize and cleared after the first conversion, so later teleporter
        /// uses are ignored.
        /// </summary>
        private bool _canCreateTeleports;

        public override void Initialize()
        {
            base.Initialize();
            _canCreateTeleports = true;

            if (Entity.TryGetComponent<ITeleportComponent>(out var teleporter))
            {
                teleporter.OnTeleporterUsed += HandleTeleporterUsed;
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            if (Entity.TryGetComponent<ITeleportComponent>(out var teleporter))
            {
                teleporter.OnTeleporterUsed -= HandleTeleporterUsed;
            }
        }

        private void HandleTeleporterUsed(Vector2Int location)
        {
            if (!_canCreateTeleports)
            {
                return;
            }

            // remove the original portal entity...
            _commandProcessor.ProcessServerRequest(new DestroyMapEntityCommand.Request(Entity.Id, DestroyReason.None));

            // add the connecting portals...
            var exit = location + Vector2Int.right;
            // Each direction is gated by its own config key, with true passed as the fallback. If
            // both keys are off, the portal is still destroyed and nothing replaces it. Example: a
            // use at (5,7) gives exit (6,7), an entrance at the portal's position leading to
            // (6,7), and a portal at (6,7) leading back.
            if (_gameConfig.TryGetValue("townPortal.allowEntrancePortal", true))
            {
                CreateTownPortalExit(Entity.Position, exit);
            }
            if (_gameConfig.TryGetValue("townPortal.allowExitPortal", true))
            {
                CreateTownPortalExit(exit, Entity.Position);
            }

            // Cleared only after the requests are made, so one use produces exactly one
            // conversion.
            _canCreateTeleports = false;
        }

        private void CreateTownPortalExit(Vector2Int from, Vector2Int to)
        {
            // Coordinates are narrowed to byte, so each must fit in 0–255; larger values wrap
            // under an unchecked cast.
            var format = new MapEntityFormat((byte)from.x, (byte)from.y, 321, null, "");
            var entity = _adventureFacade.MapEntities.CreateState(format, -1);
            var teleport = entity.GetComponentData<TeleportComponentOverridableData>();
            // The identifier comes from the new entity's id, so each created portal gets a
            // distinct one; for example, id 42 gives "TownPortal42".
            teleport.Identifier = $"TownPortal{entity.Id}";
            teleport.Locations = new List<Vector2Int> { to };
            // The new teleport inherits the owning team and the color index of the portal that
            // spawned it.
            entity.GetComponentData<TeamComponentOverridableData>().OwningTeam.SetTeamId(Entity.GetComponent<ITeamComponent>().TeamId);
            entity.GetComponentData<ColorIndexComponentOverridableData>().Color = Entity.GetComponent<IColorIndexComponent>().Color;
            _commandProcessor.ProcessServerResponse(new CreateAdventureMapEntityCommand.Response((MapEntityState)entity), ResponseProcessType.WaitForClientResponse);
        }

        #region Tap

        /// <summary>
        /// Both result handlers are empty because this component acts only through the teleporter
        /// event.
        /// </summary>
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }

        #endregion
    }
}
