using Fennelia.Networking;
using Fennelia.Sound;
using SongsOfConquest.Common.Gamestate;
using Unity.Mathematics;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
  /// <summary>
  /// Plays a sound at a map point for everyone, or for one team's client only.
  /// </summary>
  public class PlaySoundCommand : ICommandContainer
  {
    public class Request : ICommandRequest
    {
      public string SoundKey;
      public int2 Point;
      public int TeamId;
    }

    public class RequestValidator : AbstractCommandRequestValidator<Request>
    {
      protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
      {
        // Any sender may ask for a sound; the request changes no game state.
        return Succeed();
      }
    }

    public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
    {
      [Inject] private ICommonAdventureFacade _facade;
      
      protected override void Build(Request request, int clientID)
      {
        var response = new Response
        {
          SoundKey = request.SoundKey,
          Position = _facade.Level.PointToWorld(request.Point)
        };

        // A team id of zero or more sends the sound to that team's client only; a negative id
        // sends it to all.
        if (request.TeamId >= 0)
        {
          var client = _facade.Teams.GetClientForTeam(request.TeamId);
          Add(response, Fennelia.Networking.Commands.ResponseProcessType.ToClientTeam, client);
          return;
        }
        
        Add(response, Fennelia.Networking.Commands.ResponseProcessType.FOR_ALL);
      }
    }

    public class Response : ICommandResponse
    {
      public string SoundKey;
      public float3 Position;
    }

    public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
    {
      [Inject] private ISoundManager _soundManager;
      
      protected override void Execute(Response response, ExecutorInfo info)
      {
        // A world position within 0.001 of the origin is treated as having no position, so the
        // sound plays without one.
        if (math.length(response.Position) < 0.001f)
        {
          _soundManager.PostEvent(response.SoundKey);
          return;
        }
        
        _soundManager.PostEvent(response.SoundKey, response.Position);
      }
    }
  }
}
