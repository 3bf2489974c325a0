/*
 * Partnership of teams with an id and a nullable round for beacon victory.
 */
namespace SongsOfConquest.Common.Gamestate
{
    public interface IPartnershipState
    {
        int Id { get; }
        int[] TeamsInPartnership { get; }
        
        public int? RoundWhenClaimedEnoughBeaconsForVictory { get; set; }
    }
}
