/*
 * Offers a commander a set of skills to choose from when it has unspent skill points. The
 * validator and the builder both ask ISkillLookup for the choosable skills, passing the team
 * registry, the commander and the instance random seed. The builder sends the resulting list in a
 * Response. For AI-controlled teams the Response is processed normally; for other teams it is sent
 * only to the requesting client, after network synchronization.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using UnityEngine;
using Zenject;
using ICommandRequest = Fennelia.Networking.ICommandRequest;
using ICommandResponse = Fennelia.Networking.ICommandResponse;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Skills;

namespace SongsOfConquest.Common.Adventure
{
    public class CommanderSkillSelectionCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int CommanderId;

            public Request(int commanderId)
            {
                CommanderId = commanderId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private ISkillLookup _skillLookup;

            /// <summary>
            /// The conditions short-circuit left to right, so a null commander fails before any of
            /// its members are read. The commander must also have unspent skill points and at least
            /// one choosable skill. The client must be on the commander's team unless the server
            /// created the request.
            /// </summary>
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {

                var commander = _adventureFacade.Commanders.Get(request.CommanderId);

                return new ValidationResult
                    (commander != null && commander.HasUnspentSkillPoints() && _skillLookup.GetChoosableSkills(_adventureFacade.Teams, commander, _adventureFacade.InstanceRandomSeed).Count > 0 && (_adventureFacade.Teams.GetContainsClient(commander.TeamId, clientID) || info.isServerCreatedRequest));

            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private ISkillLookup _skillLookup;

            protected override void Build(Request request, int clientID)
            { 
                var commander = _adventureFacade.Commanders.Get(request.CommanderId);
                // Called with the same arguments as during validation, including the instance
                // random seed.
                var skillOptions = _skillLookup.GetChoosableSkills(_adventureFacade.Teams, commander, _adventureFacade.InstanceRandomSeed);
                // Any AiMode other than Off takes the default Add with no target client. Only
                // teams with AI off get the response addressed to clientID.
                if (_adventureFacade.Teams.Get(commander.TeamId).AiMode != Ai.AiMode.Off)
                {
                    Add(new Response(request.CommanderId, skillOptions));
                    return;
                }
                Add(new Response(request.CommanderId, skillOptions), ResponseProcessType.SendAfterNetworkSynchronized, clientID);
            }
        }

        public class Response : ICommandResponse
        {
            public int CommanderId;
            public List<SkillReference> SkillsToChooseFrom;
            public Response(int commanderId, List<SkillReference> skillsToChooseFrom)
            {
                CommanderId = commanderId;
                SkillsToChooseFrom = skillsToChooseFrom;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {

            }
        }
    }
}
