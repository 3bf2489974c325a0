/*
 * Records that an interactor interacted with a map entity in the current round. Only
 * server-created requests validate. The builder copies both ids into a MASTER_FIRST response, and
 * the executor passes them, together with Teams.CurrentRound, to the entity's InteractionStats.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
  public class RegisterMapEntityInteractionCommand : ICommandContainer
  {
    public class Request : ICommandRequest
    {
      /// <summary>
      /// Passed straight on to RegisterInteraction; nothing in this command checks what it refers
      /// to.
      /// </summary>
      public int InteractorId;
      public int MapEntityId;

      public Request(int interactorId, int mapEntityId)
      {
        InteractorId = interactorId;
        MapEntityId = mapEntityId;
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
        Add(new Response(request.InteractorId, request.MapEntityId), Fennelia.Networking.Commands.ResponseProcessType.MASTER_FIRST);
      }
    }

    public class Response : ICommandResponse
    {
      public int InteractorId;
      public int MapEntityId;

      public Response(int interactorId, int mapEntityId)
      {
        InteractorId = interactorId;
        MapEntityId = mapEntityId;
      }
    }

    public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
    {
      [Inject] private ICommonAdventureFacade _adventureFacade;

      protected override void Execute(Response response, ExecutorInfo info)
      {
        var entity = _adventureFacade.MapEntities.Get(response.MapEntityId);
        // The round is read when the response executes, so it is the round current at that moment
        // rather than when the request was made.
        entity.InteractionStats.RegisterInteraction(response.InteractorId, _adventureFacade.Teams.CurrentRound);
      }
    }
  }
}
