using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Scripting;

namespace Analytics
{
    public enum GameType
    {
        Campaign,

        /// <summary>
        /// 2 AI facing one another
        /// </summary>
        AiVsAi,

        /// <summary>
        /// Single Player vs Single AI
        /// </summary>
        PlayerVsAi,

        PlayerVsPlayer,

        AiVsAiCoop,

        /// <summary>
        /// 1+ Player on 2 Teams vs 1+ AI on 2 Teams
        /// </summary>
        PlayerVsAiCoop,

        PlayerVsPlayerCoop,
    }

    /// <summary>
    /// Describes "how good" the user is at the game.
    /// </summary>
    public enum ClientExperience
    {
        /// <summary>
        /// Unknown is zero, so a default-initialised value reads as Unknown.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Skill levels rise from Newbie at 1 to Elite at 6.
        /// </summary>
        Newbie = 1,
        Beginner = 2,
        Intermediate = 3,
        Advanced = 4,
        Professional = 5,
        Elite = 6,

        /// <summary>
        /// Reported for another human team whose experience this client does not know.
        /// </summary>
        PracticePlayer = 7,
    }

    /// <summary>
    /// Abandoned is the first member, so a default value means Abandoned.
    /// </summary>
    public enum GameOverReason
    {
        Abandoned,
        Saved,
        Victory,
        Loss,
    }
}
