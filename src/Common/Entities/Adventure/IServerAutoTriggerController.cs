/*
 * Registration point where IAutoTrigger objects are added and removed.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IServerAutoTriggerController
    {
        void Register(IAutoTrigger trigger);

        void Unregister(IAutoTrigger trigger);
    }
}
