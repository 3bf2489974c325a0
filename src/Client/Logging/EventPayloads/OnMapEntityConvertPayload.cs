/*
 * Pairs a map entity id with a commander id for a conversion event.
 */
namespace SongsOfConquest.Client.Logging.EventPayloads
{
    public class OnMapEntityConvertPayload
    {
        public int MapEntityId;
        public int CommanderId;
    }
}
