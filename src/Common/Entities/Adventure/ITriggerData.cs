/*
 * Trigger data whose only member says whether AI can trigger it.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface ITriggerData
    {
        public bool CanBeTriggeredByAi { get; }
    }
}
