/*
 * Carries a trigger id and the id of the interactor.
 */
namespace SongsOfConquest.Server
{
    public interface ITriggerPayload
    {
        string TriggerId { get; }
        int InteractorId { get; }
    }
}
