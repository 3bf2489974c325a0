/*
 * Carries the object just added to a blackboard to OnObjectAdded listeners.
 */
namespace Fennelia.UtilityAI.Blackboard
{
    public class BlackboardObjectsAddedPayload
    {
        public IBlackboardObject AddedObject { get; }

        public BlackboardObjectsAddedPayload(IBlackboardObject addedObject)
        {
            AddedObject = addedObject;
        }
    }
}
