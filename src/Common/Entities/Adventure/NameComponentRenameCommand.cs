/*
 * Sets the name key of a map entity's name component. Validation passes only when the server both
 * created and is validating the request. The builder forwards the entity id and name unchanged as
 * a MASTER_FIRST response, and the executor writes the name into NameKey.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
  public class NameComponentRenameCommand : ICommandContainer
  {
    public class Request : ICommandRequest
    {
      public int MapEntityId;
      public string Name;
    }

    public class RequestValidator : AbstractCommandRequestValidator<Request>
    {
      protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
      {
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
          Name = request.Name
        }, Fennelia.Networking.Commands.ResponseProcessType.MASTER_FIRST);
      }
    }

    public class Response : ICommandResponse
    {
      public int MapEntityId;
      public string Name;
    }

    public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
    {
      [Inject] private ICommonAdventureFacade _adventureFacade;
      
      protected override void Execute(Response response, ExecutorInfo info)
      {
        var entity = _adventureFacade.MapEntities.Get(response.MapEntityId);
        // Entities without a name component are left unchanged and no error is raised.
        if (entity.TryGetComponent(out INameComponent nameComponent))
        {
          nameComponent.NameKey = response.Name;
        }
      }
    }
  }
}
