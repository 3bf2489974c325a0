/*
 * Destroys a map entity and cleans up what depends on it. The validator accepts only
 * server-created requests whose entity id exists. The builder queues, in this order: removal of
 * stored troops, then ejection or removal of the stored commander, then removal of the entity's
 * bacterias, then the destroy Response. After those come re-enabling a disabled entity on the same
 * tile, removal of local research tied to the entity, and one new destroy request per child. The
 * child requests pass through this same validator and builder, so grandchildren are destroyed in
 * turn. The executor only removes the state; the rest of the cleanup happens in the queued
 * commands.
 */
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.Bacterias;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class DestroyMapEntityCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int MapEntityId;
            public DestroyReason Reason;

            public Request(int mapEntityId, DestroyReason reason = DestroyReason.None)
            {
                this.MapEntityId = mapEntityId;
                this.Reason = reason;
            }

            public string GetDebugInfo()
            {
                return $"MapEntityId: {this.MapEntityId}. Reason: {this.Reason}.";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(DestroyMapEntityCommand.Request request, int clientID, ValidationInfo info)
            {
                bool exists = this._adventureFacade.MapEntities.Exists(request.MapEntityId);
                return new ValidationResult(info.isServerCreatedRequest && exists);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private IWielderLookup _wielderLookup;

            protected override void Build(DestroyMapEntityCommand.Request request, int clientID)
            {
                var mapEntity = this._adventureFacade.MapEntities.Get(request.MapEntityId);
                var storedTroops = this._adventureFacade.MapEntities.GetStoredTroops(request.MapEntityId);

                // A null result means there are no stored troops; each stored troop gets its own
                // removal request.
                if (storedTroops != null)
                {
                    for (int i = 0; i < storedTroops.Length; i++)
                    {
                        Add(new RemoveTroopCommand.Request(storedTroops[i].Id));
                    }
                }

                var storedCommander = this._adventureFacade.MapEntities.GetStoredCommander(request.MapEntityId);
                if (storedCommander != null)
                {
                    // A stored commander whose wielder usage is playable is ejected from the
                    // building; any other stored commander is removed outright.
                    if (_wielderLookup.Get(storedCommander.Reference).Usage.IsPlayable())
                    {
                        Add(new EjectCommanderFromBuildingCommand.Request(request.MapEntityId));
                    }
                    else
                    {
                        Add(new RemoveCommanderCommand.Request(storedCommander.Id, true, true));
                    }
                }

                var position = mapEntity.Position;
                // This is found before the destroy is queued, using the entity's position.
                // SingleOrDefault throws if more than one disabled state shares that position.
                var destroyedStateThatWasEnabled = this._adventureFacade.MapEntities.AllStates.SingleOrDefault(x => x.Position == position && x.IsEnabled == false);
                
                Add(new RemoveAdventureBacteriasFromOwnerCommand.Request(request.MapEntityId, typeof(IMapEntityState)));

                // As when the entity was created, entities with ghost data are destroyed with Both
                // and all others with Localize.
                var destroyResponseType = mapEntity.GetComponentOverridableData<IGhostComponentOverridableData>() == null ? ResponseProcessType.Localize : ResponseProcessType.Both;

                var blueprint = this._adventureFacade.MapEntities.GetBlueprint(mapEntity.BlueprintId);
                // The owning team, category, visibility and bacteria flags are captured here,
                // while the entity still exists. A null Bacterias or BacteriaModifiers collection
                // counts as having none.
                Add(new DestroyMapEntityCommand.Response((AdventureMapEntities) mapEntity.BlueprintId, this._adventureFacade.MapEntities.GetOwningTeamId(mapEntity.Id), request.MapEntityId, blueprint.Category, mapEntity.IsVisibleInGame,  mapEntity.Bacterias != null && mapEntity.Bacterias.Count > 0, mapEntity.BacteriaModifiers != null && mapEntity.BacteriaModifiers.Count > 0, request.Reason), destroyResponseType);

                if (destroyedStateThatWasEnabled != null)
                {
                    // The disabled entity that was found earlier is re-enabled only after the
                    // destroy Response has been queued.
                    Add(new EnableMapEntityCommand.Request(destroyedStateThatWasEnabled.Id));
                }
                
                foreach (var localResearch in this._adventureFacade.Research.All.Where(x => x.Scope == Common.Research.ResearchScope.Local && x.RequiredMapEntityId == request.MapEntityId))
                {
                    // Local research that requires this entity is removed by adding its Response
                    // directly with Localize, without going through a request.
                    Add(new Common.Adventure.RemoveResearchCommand.Response(localResearch.Id), ResponseProcessType.Localize);
                }

                var children = this._adventureFacade.MapEntities.GetChildEntities(request.MapEntityId);
                foreach (var child in children)
                {
                    // Child destroy requests use the default reason None, not the parent's reason.
                    Add(new DestroyMapEntityCommand.Request(child.Id));
                }
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public AdventureMapEntities Type;
            public int OwningTeamId;
            public int MapEntityId;
            public MapEntityCategory MapEntityCategory;
            public DestroyReason Reason;
            public bool HadModifiers;
            public bool HadBacterias;
            public bool WasVisibleInGame;
            
            public Response(AdventureMapEntities type, int owningTeamId, int mapEntityId,  MapEntityCategory mapEntityCategory, bool wasVisibleInGame, bool hadBacterias, bool hadModifiers, DestroyReason reason = DestroyReason.None)
            {
                this.Type = type;
                this.OwningTeamId = owningTeamId;
                this.MapEntityId = mapEntityId;
                this.MapEntityCategory = mapEntityCategory;
                this.Reason = reason;
                this.WasVisibleInGame = wasVisibleInGame;
                this.HadBacterias = hadBacterias;
                this.HadModifiers = hadModifiers;
            }

            public string GetDebugInfo()
            {
                return $"Type: {this.Type}. OwningTeamId: {this.OwningTeamId}. MapEntityId: {this.MapEntityId}. MapEntityCategory: {this.MapEntityCategory}. DestroyReason: {this.Reason}. HadModifiers: {HadModifiers}. HadBacterias: {HadBacterias}.  WasVisibleInGame: {WasVisibleInGame}";
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                this._adventureFacade.MapEntities.RemoveState(response.MapEntityId);
            }
        }
    }
}
