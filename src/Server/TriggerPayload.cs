/*
 * Carries an interactor id and an optional trigger identifier, both set once in the constructor,
 * through virtual get-only properties.
 */
namespace SongsOfConquest.Server
{
    public class TriggerPayload : ITriggerPayload
    {
        public virtual string TriggerId { get; }
        public virtual int InteractorId { get; }
        public TriggerPayload(int interactorId, string triggerIdentifier = "")
        {
			TriggerId = triggerIdentifier;
			InteractorId = interactorId;
        }
    }
}
