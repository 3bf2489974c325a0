namespace SongsOfConquest.Common.Adventure.Events.TeamLost
{
    public class OnTeamLostPayload
    {
        /// <summary>
        /// Team that lost, with the display texts for the defeat.
        /// </summary>
        public int TeamId;
        public string LoseConditionText;
        public string CustomText;
    }
}
