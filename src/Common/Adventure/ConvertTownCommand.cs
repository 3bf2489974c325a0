/*
 * Checks that a town or settlement is due for conversion and, if so, hands the same entity and
 * team ids to ConvertMapEntityCommand. The validator requires the entity to be a town or
 * settlement in the Convert claim state with no rounds left until conversion. It also requires the
 * request to be server-created after the game has started.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class ConvertTownCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int MapEntityId;
            public int NewTeamId;

            public Request(int mapEntityId, int newTeamId)
            {
                MapEntityId = mapEntityId;
                NewTeamId = newTeamId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _facade = null;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                IMapEntity entity = _facade.MapEntities.Get(request.MapEntityId);
                // A missing entity fails here too, since a null category matches neither allowed
                // value.
                if (entity?.Category != MapEntityCategory.Town && entity?.Category != MapEntityCategory.Settlement)
                {
                    return Fail();
                }

                if (!entity.TryGetComponent(out IClaimableComponent claimableComponent) || claimableComponent.Status != MapEntityClaimState.Convert)
                {
                    return Fail();
                }

                // A count of zero or less passes; any positive count of rounds left fails.
                if (_facade.MapEntities.GetRoundsLeftUntilConvert(entity.Id) > 0)
                {
                    return Fail();
                }
                
                if (!info.isServerCreatedRequest || !_facade.IsGameStarted)
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // All conversion work happens in ConvertMapEntityCommand, whose own validator
                // checks server creation and game start again.
                Add(new ConvertMapEntityCommand.Request(request.MapEntityId, request.NewTeamId));
            }
        }
    }
}
