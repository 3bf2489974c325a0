/*
 * Records that an interactor triggered a map entity in the current round, tagged with a string
 * identifier. Works like the interaction register command but writes to TriggerStats and carries
 * Identifier unchanged through request, response and executor. Only server-created requests
 * validate, and the response is sent as MASTER_FIRST.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
  public class RegisterMapEntityTriggerCommand : ICommandContainer
  {
    public class Request : ICommandRequest
    {
      public int InteractorId;
      public int MapEntityId;
      /// <summary>
      /// Passed through as given; nothing here checks it for null or empty.
      /// </summary>
      public string Identifier;

      public Request(int interactorId, int mapEntityId, string identifier)
      {
        InteractorId = interactorId;
        MapEntityId = mapEntityId;
        Identifier = identifier;
      }
    }

    public class RequestValidator : AbstractCommandRequestValidator<Request>
    {
      protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
      {
        return new ValidationResult(info.isServerCreatedRequest);
      }
    }

    public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
    {
      protected override void Build(Request request, int clientID)
      {
        Add(new Response(request.InteractorId, request.MapEntityId, request.Identifier), Fennelia.Networking.Commands.ResponseProcessType.MASTER_FIRST);
      }
    }

    public class Response : ICommandResponse
    {
      public int InteractorId;
      public int MapEntityId;
      public string Identifier;

      public Response(int interactorId, int mapEntityId, string identifier)
      {
        InteractorId = interactorId;
        MapEntityId = mapEntityId;
        Identifier = identifier;
      }
    }

    public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
    {
      [Inject] private ICommonAdventureFacade _adventureFacade;

      protected override void Execute(Response response, ExecutorInfo info)
      {
        var entity = _adventureFacade.MapEntities.Get(response.MapEntityId);
        // Unlike the interaction command, this calls TriggerStats and passes the identifier as a
        // third argument; the round is read at execution time.
        entity.TriggerStats.RegisterInteraction(response.InteractorId, _adventureFacade.Teams.CurrentRound, response.Identifier);
      }
    }
  }
}
