/*
 * Carries the object just removed from a blackboard to OnObjectRemoved listeners.
 */
namespace Fennelia.UtilityAI.Blackboard
{
    public class BlackboardObjectsRemovedPayload
    {
        public IBlackboardObject RemovedObject { get; }

        public BlackboardObjectsRemovedPayload(IBlackboardObject removedObject)
        {
            RemovedObject = removedObject;
        }
    }
}
