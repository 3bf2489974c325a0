/*
 * Takes a snapshot of one commander's four mood values and the configured recruitment threshold,
 * then answers recruit questions from that snapshot. The values are read once in Create, so an
 * existing Data does not see later mood changes.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class MoodDecisionInput : AbstractDecisionInputCache<int, MoodDecisionInput.Data>
    {
        public class Data
        {
            private readonly Dictionary<AiCommanderMood, float> _moods;
            private readonly float _recruitmentThreshold;

            public bool WantToRecruit => _moods[AiCommanderMood.Recruit] > _recruitmentThreshold;
            /// <summary>
            /// Forcing scales the mood by 0.75 first. With a threshold of 0.3, a Recruit mood of
            /// 0.35 wants to recruit, but 0.35 × 0.75 = 0.2625 is not above 0.3, so it does not
            /// force; forcing needs a mood above 0.4.
            /// </summary>
            public bool WantToForceRecruit => _moods[AiCommanderMood.Recruit] * 0.75f > _recruitmentThreshold;

            /// <summary>
            /// Each mood has a floor of 0.1, so a mood of 0.02 returns 0.1. Asking for a mood that
            /// is not one of the four keys throws KeyNotFoundException.
            /// </summary>
            public float Get(AiCommanderMood mood) => Mathf.Max(_moods[mood], 0.1f);

            public Data(Dictionary<AiCommanderMood, float> moods, float recruitmentThreshold)
            {
                _moods = moods;
                _recruitmentThreshold = recruitmentThreshold;
            }
        }
        
        [Inject] private IAiSettings _aiSettings;
        
        public MoodDecisionInput([NotNull] List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies) { }

        protected override Data Create(int commanderId)
        {
            var commander = AdventureFacade.Commanders.Get(commanderId);
            return new Data(new Dictionary<AiCommanderMood, float>
            {
                { AiCommanderMood.Defend, commander.Ai.Mood.CurrentMood.GetValue(AiCommanderMood.Defend) },
                { AiCommanderMood.Gather, commander.Ai.Mood.CurrentMood.GetValue(AiCommanderMood.Gather) },
                { AiCommanderMood.Offend, commander.Ai.Mood.CurrentMood.GetValue(AiCommanderMood.Offend) },
                { AiCommanderMood.Recruit, commander.Ai.Mood.CurrentMood.GetValue(AiCommanderMood.Recruit) },
            },  _aiSettings.Adventure.Commander.Recruitment.RecruitmentBehaviorThreshold);
        }
    }
}
