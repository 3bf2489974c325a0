/*
 * Sets or clears the PreventWallConstruction flag on a map entity's walls component; the walls
 * level-up validator reads this flag to refuse upgrades. Validation fails for unknown entities or
 * ones without walls. Otherwise it passes only when the server both created and is validating the
 * request. The builder copies the values into a MASTER_FIRST response, which the executor writes
 * onto the component.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
  public class PreventWallConstructionCommand : ICommandContainer
  {
    public class Request : ICommandRequest
    {
      public int MapEntityId;
      public bool PreventWallConstruction;
    }

    public class RequestValidator : AbstractCommandRequestValidator<Request>
    {
      [Inject] private ICommonAdventureFacade _adventureFacade;

      protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
      {
        var entity = _adventureFacade.MapEntities.Get(request.MapEntityId);
        // Checked before the component test so that an id with no entity fails here.
        if (entity == null)
          return Fail();
        if (!entity.HasComponent<IWallsComponent>())
          return Fail();
        
        return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
      }
    }

    public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
    {
      protected override void Build(Request request, int clientID)
      {
        Add(new Response
        {
          MapEntityId = request.MapEntityId,
          PreventWallConstruction = request.PreventWallConstruction
        }, Fennelia.Networking.Commands.ResponseProcessType.MASTER_FIRST);
      }
    }

    public class Response : ICommandResponse
    {
      public int MapEntityId;
      public bool PreventWallConstruction;
    }

    public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
    {
      [Inject] private ICommonAdventureFacade _adventureFacade;
      
      protected override void Execute(Response response, ExecutorInfo info)
      {
        // The component is fetched without a presence test because validation already required it.
        _adventureFacade.MapEntities.Get(response.MapEntityId)
          .GetComponent<IWallsComponent>()
          .PreventWallConstruction = response.PreventWallConstruction;
      }
    }
  }
}
