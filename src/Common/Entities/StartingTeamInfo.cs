/*
 * Stores a starting team as an enum value one higher than its team id: team id 0 is stored as 1,
 * and GetTeamId subtracts one to reverse it.
 */
using System;

namespace SongsOfConquest.Common.Entities
{
    [Serializable]
    public class StartingTeamInfo
    {
        public StartingTeamType Team;
        
        public void SetTeamId(int teamId)
        {
            Team = (StartingTeamType)(teamId + 1);
        }

        public int GetTeamId()
        {
            return Team.GetTeamId();
        }
    }

    public static class StartingTeamTypeExtensions
    {
        public static int GetTeamId(this StartingTeamType stt)
        {
            return (int)stt - 1;
        }
    }
}
