/*
 * Removes one research state, identified by its id, from the adventure facade's research
 * collection when the response executes. The response carries only that id, and the executor does
 * nothing else.
 */
using Fennelia.Networking;
using Zenject;
using AdventureFacade = SongsOfConquest.Common.Gamestate.ICommonAdventureFacade;

namespace SongsOfConquest.Common.Adventure
{
    public class RemoveResearchCommand : ICommandContainer
    {
        public class Response : ICommandResponse
        {
            public int ResearchStateId;

            public Response(int researchStateId)
            {
                ResearchStateId = researchStateId;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private AdventureFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                _facade.Research.Remove(response.ResearchStateId);
            }
        }
    }
}
