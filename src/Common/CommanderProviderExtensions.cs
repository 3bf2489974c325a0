/*
 * Gives a team's new commander a birth number one above the highest among that team's commanders,
 * or 1 when the team has none; for example, a highest value of 3 gives 4.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
    public static class CommanderProviderExtensions
    {
        public static int GetNextBirthNumber(this List<ICommanderState> list, int teamId)
        {
            return list.Where(x => x.TeamId == teamId).Select(x => x.BirthNumber).DefaultIfEmpty(0).Max() + 1;
        }
    }
}
