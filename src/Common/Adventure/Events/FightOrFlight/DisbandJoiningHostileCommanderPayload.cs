namespace SongsOfConquest.Common.Adventure.Events.FightOrFlight
{
    public class DisbandJoiningHostileCommanderPayload
    {
        /// <summary>
        /// The joining commander is disbanded into the receiving one.
        /// </summary>
        public int JoiningCommanderId;
        public int ReceivingCommanderId;
    }
}
