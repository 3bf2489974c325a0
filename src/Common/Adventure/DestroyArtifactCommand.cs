/*
 * Destroys an artifact through the networked command pipeline. A Request carrying the artifact id
 * is checked by RequestValidator, then ResponseBuilder turns it into follow-up requests plus a
 * broadcast Response, and ResponseExecutor applies that Response by removing the artifact from the
 * facade's artifact store. Server-created requests only need the artifact to exist. Client
 * requests must also come from a client of the owning commander's team, unless that team is AI,
 * and the artifact must pass its unequip check.
 */
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure.Bacterias;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class DestroyArtifactCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int ArtifactId;

            public Request(int artifactId)
            {
                ArtifactId = artifactId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            private const byte NoSuchArtifact = 1;
            private const byte NoOwner = 2;
            private const byte WrongClient = 3;
            public const byte CantDestroyBecauseOfCommand = 3;

            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            [Inject]
            private IBacteriaLookup _bacteriaLookup;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                IArtifactState artifact = _adventureFacade.Artifacts.Get(request.ArtifactId);
                if (artifact == null)
                {
                    return Fail(NoSuchArtifact);
                }

                // Requests created by the server are accepted as soon as the artifact exists,
                // skipping the owner, client and unequip checks below.
                if (info.isServerCreatedRequest)
                {
                    return Succeed();
                }
                
                ICommanderState commander = _adventureFacade.Commanders.Get(artifact.OwnerId);
                if (commander == null)
                {
                    return Fail(NoOwner);
                }

                ITeamState team = _adventureFacade.Teams.Get(commander.TeamId);
                // An AI-controlled team accepts any client, while a human team must contain the
                // sending client.
                if (!team.IsAiPlayer() && !_adventureFacade.Teams.GetContainsClient(team.Id, clientID))
                {
                    return Fail(WrongClient);
                }
                
                // The unequip check is given the owning commander and that commander's troops, and
                // a negative result blocks destruction.
                if(!artifact.CanUnequip(
                    _bacteriaLookup, 
                    commander, 
                    _adventureFacade.Troops.GetForCommander(commander.Id)).CanUnequip)
                {
                    return Fail(CantDestroyBecauseOfCommand);
                }
                
                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            
            [Inject]
            private IBacteriaLookup _bacteriaLookup;

            protected override void Build(Request request, int clientID)
            {
                // The bacteria removal for this artifact is queued first, ahead of the broadcast
                // Response that deletes the artifact state.
                Add(new RemoveAdventureBacteriasFromOwnerCommand.Request(request.ArtifactId, typeof(IArtifactState)));
                Add(new Response(request.ArtifactId), ResponseProcessType.Broadcast);
                // Any formation resort requests produced for this artifact id are queued after the
                // Response, one Add per request.
                foreach (ICommandRequest resortRequest in request.ArtifactId.ResortFormationIndexes(
                             _adventureFacade,
                             _bacteriaLookup))
                {
                    Add(resortRequest);
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int ArtifactId;

            public Response(int artifactId)
            {
                ArtifactId = artifactId;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;


            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The artifact is removed on each receiver that executes the broadcast Response,
                // not in the builder.
                _adventureFacade.Artifacts.Remove(response.ArtifactId);
            }
        }
    }
}
