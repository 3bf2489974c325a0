namespace SongsOfConquest.Common.Adventure.Events.FightOrFlight
{
    public class OnAttackCancelledPayload
    {
        /// <summary>
        /// Ids of the commanders whose attack was called off.
        /// </summary>
        public int AttackingCommanderId;
        public int DefendingCommanderId;
    }
}
