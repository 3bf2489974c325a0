/*
 * Plain data holder with a team id and two text strings.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnTeamLostPayload
    {
        public int TeamId;
        public string LoseConditionText;
        public string CustomText;
    }
}
