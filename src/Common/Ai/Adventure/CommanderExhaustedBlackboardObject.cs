/*
 * Blackboard entry that holds one commander's state, set at construction and never changed.
 */
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class CommanderExhaustedBlackboardObject : IBlackboardObject
    {
        public ICommanderState Commander { get; }

        public CommanderExhaustedBlackboardObject(ICommanderState commander)
        {
            Commander = commander;
        }
    }
}
