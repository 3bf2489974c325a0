/*
 * Evaluates win conditions with the same signature as the lose evaluator: a request queue and a
 * command response.
 */
using System.Collections.Generic;
using Fennelia.Networking;

namespace SongsOfConquest.Server.Adventure
{
    public interface IWinConditionEvaluator
    {
        void Evaluate(Queue<ICommandRequest> requestQueue, ICommandResponse response);
    }
}
