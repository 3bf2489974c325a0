/*
 * Maps the current round onto a calendar of seven-page chapters, numbering chapters and pages from
 * one.
 */
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;

namespace SongsOfConquest {
    public static class TeamQueueFacadeCalendarExtensions {
        
        public static int GetNumPagesInChapter(this ICommonTeamFacade facade) {
            return 7;
        }

        public static int GetChapter(this ICommonTeamFacade facade) {
            float round = facade.CurrentRound;
            float num = facade.GetNumPagesInChapter();
            // Round 13 gives 13 / 7 floored to 1, so chapter 2; GetPage gives 13 mod 7 + 1, page
            // 7.
            return Mathf.FloorToInt(round / num) + 1;
        }

        public static int GetPage(this ICommonTeamFacade facade) {
            float round = facade.CurrentRound;
            float num = facade.GetNumPagesInChapter();
            return Mathf.FloorToInt(round % num) + 1;
        }
    }
}
