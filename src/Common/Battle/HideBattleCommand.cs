/*
 * Carries the attacker and defender team ids in a response whose executor does nothing. This
 * container declares no request, validator or builder.
 */
using Fennelia.Networking;

namespace SongsOfConquest.Common.Battle
{
    public class HideBattleCommand : ICommandContainer
    {
        public class Response : ICommandResponse
        {
            public int AttackerTeamId;
            public int DefenderTeamId;

            public Response(int attackerTeamId, int defenderTeamId)
            {
                AttackerTeamId = attackerTeamId;
                DefenderTeamId = defenderTeamId;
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
