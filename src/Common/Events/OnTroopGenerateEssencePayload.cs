/*
 * Plain data holder pairing a troop id with a receiving commander id.
 */
namespace SongsOfConquest.Common.Events
{
    public class OnTroopGenerateEssencePayload
    {
        public int TroopId;
        public int ReceivingCommanderId;
    }
}
