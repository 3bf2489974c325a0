/*
 * Evaluates lose conditions from a command response, with a queue of command requests passed in
 * for the evaluator to use.
 */
using System.Collections.Generic;
using Fennelia.Networking;

namespace SongsOfConquest.Server.Adventure
{
    public interface ILoseConditionEvaluator
    {
        void Evaluate(Queue<ICommandRequest> requestQueue, ICommandResponse response);
    }
}
