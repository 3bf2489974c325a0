/*
 * Plain data holder pairing an attacking commander id with a defending commander id.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnAttackCancelledPayload
    {
        public int AttackingCommanderId;
        public int DefendingCommanderId;
    }
}
