/*
 * Carries the ids of the attacking and fleeing commanders and the experience reward when a hostile
 * flees, all set together by its constructor.
 */
namespace SongsOfConquest.Client.Logging.EventPayloads
{
    public class HostileFledPayload
    {
        public int AttackingCommanderId;
        public int FleeingCommanderId;
        public int ExperienceReward;

        public HostileFledPayload(int attackingCommanderId, int fleeingCommanderId, int experienceReward)
        {
            AttackingCommanderId = attackingCommanderId;
            FleeingCommanderId = fleeingCommanderId;
            ExperienceReward = experienceReward;
        }
    }
}
