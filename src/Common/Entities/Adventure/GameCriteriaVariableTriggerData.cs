/*
 * Queues a criteria-variable update that applies Operator and Value to the variable named
 * Identifier, keyed either by team or by commander.
 */
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class GameCriteriaVariableTriggerData
    {
        public string Identifier;
        public GameCriteriaVariableType Type;
        public GameCriteriaVariableOperator Operator;
        public int Value;

        public void Trigger(TriggeredCommandsContainer commandsContainer, int teamId, ICommanderState commander)
        {
            // Team variables are keyed by the team id as text, so team 3 gives "3". Other types
            // use the commander's reference name, so commander is read only in that case.
            string key = Type == GameCriteriaVariableType.Team ? teamId.ToString() : commander.Reference.Name;
            var request = new GameCriteriaVariableCommand.Request(Identifier, Type, key, Operator, Value);
            commandsContainer.QueueRequest(request);
        }
    }
}
