/*
 * Serializable AI tuning data for adventure commanders: recruitment parameters, a set of moods and
 * a fallback mood. Each mood holds four float weights (gather, offend, defend, recruit); it prints
 * them with up to two decimals and converts explicitly into an AiCommanderMoodContainer by setting
 * each weight under its matching AiCommanderMood key.
 */
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [System.Serializable]
    public struct AdventureAiSettings
    {
        public CommanderSettings Commander;
        
        [System.Serializable]
        public struct CommanderSettings
        {

            public ArmyRecruitment Recruitment;

            /// <summary>
            /// FallbackMood is a struct, so it always exists, with all weights zero by default;
            /// Moods may be null.
            /// </summary>
            public CommanderMood[] Moods;
            public CommanderMood FallbackMood;
            
            [System.Serializable]
            public struct CommanderMood
            {
            
                public float Gather;
                public float Offend;
                public float Defend;
                public float Recruit;

                public override string ToString()
                {
                    return $"(gather:{Format(Gather)}, offend:{Format(Offend)}, defend:{Format(Defend)}, recruit:{Format(Recruit)})";
                }

                private static string Format(float value)
                {
                    // The format 0.## drops trailing zeros: 0.5 prints as 0.5, 1 as 1, and 0.333
                    // as 0.33.
                    return $"{value:0.##}";
                }

                /// <summary>
                /// The explicit cast builds a new container on each call, mapping the four weights
                /// one-to-one to mood keys.
                /// </summary>
                public static explicit operator AiCommanderMoodContainer(CommanderMood commanderMood)
                {
                    var container = new AiCommanderMoodContainer();
                    container.SetValue(AiCommanderMood.Gather, commanderMood.Gather);
                    container.SetValue(AiCommanderMood.Offend, commanderMood.Offend);
                    container.SetValue(AiCommanderMood.Defend, commanderMood.Defend);
                    container.SetValue(AiCommanderMood.Recruit, commanderMood.Recruit);
                    return container;
                }
                
            }
            
            [System.Serializable]
            public struct ArmyRecruitment
            {
                public float NeutralArmyValueMultiplier;
                public float PlayerArmyValueMultiplier;
                public float ArmyValueGainSpeed;
                public float ArmyValueLoseSpeed;
                
                
                public float RecruitmentBehaviorAmount;
                public float RecruitmentBehaviorThreshold;
                public float RecruitmentBehaviorCooldown;
            }

        }

    }
}
