/*
 * Keeps each team's research enabled only while the team owns at least one usable building of the
 * type that research requires. Responses that add or restore a building may enable matching
 * research: create, enable, pillage back to Normal, or gaining it by claim. Responses that remove
 * or impair one may disable it: destroy, disable, pillage, or losing it by claim. The resulting
 * state-change requests are queued, and HandleUpdate sends one of them per call once the game has
 * started.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.ServerSystem;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using System.Collections.Generic;
using System.Linq;
using Fennelia.MapGenerator.UVX;
using Fennelia.Utilities;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Server.Adventure
{
    public class ResearchEnablerReactiveSystem : AbstractReactiveSystem
    {
        private IServerCommandProcessor _commandProcessor;
        private IServerAdventureFacade _adventureFacade;
        /// <summary>
        /// Holds pending SetResearchState requests in the order they were raised. The enable and
        /// disable helpers fill it, and each HandleUpdate takes one out.
        /// </summary>
        private Queue<ICommandRequest> _requestQueue = new Queue<ICommandRequest>();

        public ResearchEnablerReactiveSystem(IServerCommandProcessor commandProcessor, IServerAdventureFacade adventureFacade)
        {
            _commandProcessor = commandProcessor;
            _adventureFacade = adventureFacade;
        }

        public override void HandleResponseExecuted(ICommandResponse r)
        {
            if (r is CreateAdventureMapEntityCommand.Response createResponse)
            {
                EnableDisabledResearch((AdventureMapEntities)createResponse.State.BlueprintId, _adventureFacade.MapEntities.GetOwningTeamId(createResponse.State.Id));
            }
            else if (r is EnableMapEntityCommand.Response enableResponse)
            {
                EnableDisabledResearch((AdventureMapEntities)_adventureFacade.MapEntities.Get(enableResponse.MapEntityId).BlueprintId, _adventureFacade.MapEntities.GetOwningTeamId(enableResponse.MapEntityId));
            }
            else if (r is DestroyMapEntityCommand.Response destroyResponse)
            {
                // The destroy response carries the type and owning team itself, so the removed
                // entity is not looked up.
                DisableEnabledResearch(destroyResponse.Type, destroyResponse.OwningTeamId);
            }
            else if (r is DisableMapEntityCommand.Response disableResponse)
            {
                DisableEnabledResearch((AdventureMapEntities)_adventureFacade.MapEntities.Get(disableResponse.MapEntityId).BlueprintId, _adventureFacade.MapEntities.GetOwningTeamId(disableResponse.MapEntityId));
            }
            else if (r is PillageBuildingCommand.Response pillageResponse)
            {
                // Pillage responses with any other building state change no research.
                switch (pillageResponse.NewBuildingState)
                {
                    case BuildingState.Normal:
                        EnableDisabledResearch((AdventureMapEntities)_adventureFacade.MapEntities.Get(pillageResponse.MapEntityId).BlueprintId, _adventureFacade.MapEntities.GetOwningTeamId(pillageResponse.MapEntityId));
                        break;
                    case BuildingState.Pillaged:
                        DisableEnabledResearch((AdventureMapEntities)_adventureFacade.MapEntities.Get(pillageResponse.MapEntityId).BlueprintId, _adventureFacade.MapEntities.GetOwningTeamId(pillageResponse.MapEntityId));
                        break;
                }
            }
            else if (r is ClaimMapEntityCommand.Response claimResponse)
            {
                // For a claim, each child building is treated as lost by the previous owner and
                // then gained by the new one, in that order.
                var children = _adventureFacade.MapEntities.GetChildEntities(claimResponse.MapEntityId);
                foreach (var child in children)
                {
                    DisableEnabledResearch((AdventureMapEntities)child.BlueprintId, claimResponse.PreviousOwnerTeamId);
                    EnableDisabledResearch((AdventureMapEntities)child.BlueprintId, claimResponse.NewTeamId);
                }
            }
        }

        public override void HandleUpdate()
        {
            // Requests wait until the game has started. After that one is sent per update, so five
            // queued requests take five updates.
            if (_requestQueue.Count > 0 && _adventureFacade.IsGameStarted)
                _commandProcessor.ProcessServerRequest(_requestQueue.Dequeue());
        }

        private void DisableEnabledResearch(AdventureMapEntities removedType, int teamId)
        {
            // A team id of -1 makes the helper return without queuing anything.
            if (teamId == -1)
                return;

            // Research stays enabled while another valid building of the same type remains, for
            // example when one of two such buildings is destroyed.
            if (HasValidResearchBuildingOfType(removedType, teamId))
                return;

            // Only research that is currently enabled and requires exactly this entity type is
            // queued for disabling.
            foreach (var state in _adventureFacade.Research.GetGlobal(teamId).Where(x => x.IsEnabled && x.RequiredMapEntity == removedType))
            {
                _requestQueue.Enqueue(new SetResearchStateCommand.Request(state.Id, false));
            }
        }

        private void EnableDisabledResearch(AdventureMapEntities createdType, int teamId)
        {
            if (teamId == -1)
                return;

            // Enabling needs a valid building of the type to exist now. If every owned building of
            // that type is pillaged or besieged, nothing is queued.
            if (!HasValidResearchBuildingOfType(createdType, teamId))
                return;

            foreach (var state in _adventureFacade.Research.GetGlobal(teamId).Where(x => !x.IsEnabled && x.RequiredMapEntity == createdType))
            {
                _requestQueue.Enqueue(new SetResearchStateCommand.Request(state.Id, true));
            }
        }

        /// <summary>
        /// A building counts as valid when it is neither pillaged nor under siege. A single such
        /// building of the type is enough to return true.
        /// </summary>
        private bool HasValidResearchBuildingOfType(AdventureMapEntities entityType, int teamId)
        {
            var allOfType = _adventureFacade.MapEntities.GetAllOwnedEntitiesOfType(teamId, (ushort)entityType);
            if (allOfType.Any(x => !x.GetIsPillaged() && !x.GetIsUnderSiege(_adventureFacade)))
                return true;

            return false;
        }
    }
}
