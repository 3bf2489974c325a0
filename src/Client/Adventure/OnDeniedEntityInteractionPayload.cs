/*
 * Immutable payload that pairs an entity id and a commander id with a localized name, a localized
 * message and a smaller-notification flag, all fixed in the constructor.
 */
namespace SongsOfConquest.Client.Adventure
{
    public class OnDeniedEntityInteractionPayload
    {
        public readonly int EntityId;
        public readonly int CommanderId;
        public readonly string LocalizedEntityName;
        public readonly string LocalizedMessage;
        public readonly bool UseSmallerNotification;

        public OnDeniedEntityInteractionPayload(int entityId, int commanderId, string localizedEntityName, string localizedMessage, bool useSmallerNotification)
        {
            EntityId = entityId;
            CommanderId = commanderId;
            LocalizedEntityName = localizedEntityName;
            LocalizedMessage = localizedMessage;
            UseSmallerNotification = useSmallerNotification;
        }
    }
}
