/*
 * Sets the IsBroken flag of one map entity chosen by id. It reuses IsBrokenCommand's Response, so
 * IsBrokenCommand's executor writes the flag. The validator requires the entity to carry an
 * IIsBrokenComponent and accepts only server-created requests validated on the server. The builder
 * broadcasts a single Response built from the request's id and flag.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;


namespace SongsOfConquest.Common.Entities.Adventure 
{
    public class MapEntityIsBrokenCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int MapEntityId;
            public bool IsBroken;
        }

        public class Validator : Fennelia.Networking.AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if(!_adventureFacade.MapEntities.Get(request.MapEntityId).HasComponent<IIsBrokenComponent>())
                {
                    // The fail code is shared with IsBrokenCommand, so both commands report a
                    // missing component with the same value.
                    return Fail(IsBrokenCommand.RequestValidator.NoIsBrokenComponentFound);
                }

                return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : Fennelia.Networking.AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // Only the single-entity form exists here: there is no Reference lookup, so
                // exactly one Response is added per request.
                Add(new IsBrokenCommand.Response() {MapEntityId = request.MapEntityId, IsBroken = request.IsBroken}, ResponseProcessType.Broadcast);
            }
        }
    }
}
