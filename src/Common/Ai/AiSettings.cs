/*
 * Holds adjustable AI processing limits and the default adventure tuning. ProcessingSettings
 * raises OnChanged after every setter, so listeners are told about each change as it happens. Its
 * constructor also goes through the setters, before any listener can be attached. AiSettings
 * starts with a new ProcessingSettings and an adventure settings object built by
 * CreateDefaultAdventureSettings, and either can be replaced through its setter.
 */
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class ProcessingSettings
    {
        private int _minNumConsiderationsPerFrame;

        private int _minNumOptionsPerFrame;

        private System.Type _providerToBreakOn;

        public System.Action OnChanged { get; set; }

        /// <summary>
        /// Setting the value raises OnChanged even when the new value equals the old one.
        /// </summary>
        public int MinNumConsiderationsPerFrame
        {
            get => _minNumConsiderationsPerFrame;
            set
            {
                _minNumConsiderationsPerFrame = value;
                OnChanged.SafeInvoke();
            }
        }

        public int MinNumOptionsPerFrame
        {
            get => _minNumOptionsPerFrame;
            set
            {
                _minNumOptionsPerFrame = value;
                OnChanged.SafeInvoke();
            }
        }

        public System.Type ProviderToBreakOn
        {
            get => _providerToBreakOn;
            set
            {
                _providerToBreakOn = value;
                OnChanged.SafeInvoke();
            }
        }

        /// <summary>
        /// The defaults are at least 5 considerations and 3 options per frame.
        /// </summary>
        public ProcessingSettings()
        {
            MinNumConsiderationsPerFrame = 5;

            MinNumOptionsPerFrame = 3;
        }
    }

    public class AiSettings : IAiSettings
    {
        private bool _hasCustomAdventureSettings = false;

        private bool _hasCustomBattleSettings = false;

        public ProcessingSettings Processing { get; set; } = new ProcessingSettings();

        /// <summary>
        /// The static builder runs for each new AiSettings, so instances never share one adventure
        /// settings object.
        /// </summary>
        public Adventure.AdventureAiSettings Adventure { get; set; } = CreateDefaultAdventureSettings();

        [Zenject.Inject]
        public AiSettings()
        {
        }

        /// <summary>
        /// The adventure tuning used when no custom settings are given.
        /// </summary>
        private static Adventure.AdventureAiSettings CreateDefaultAdventureSettings()
        {
            // Every entry in Moods and FallbackMood is built through Mood, with weights in the
            // order gather, offend, defend, recruit. The fallback is the only mood with a recruit
            // weight below 1.
            return new Adventure.AdventureAiSettings
            {
                Commander = new Adventure.AdventureAiSettings.CommanderSettings
                {
                    Recruitment = new Adventure.AdventureAiSettings.CommanderSettings.ArmyRecruitment
                    {
                        NeutralArmyValueMultiplier = 1f,
                        PlayerArmyValueMultiplier = 1f,
                        ArmyValueGainSpeed = 0.1f,
                        ArmyValueLoseSpeed = 0.05f,
                        RecruitmentBehaviorAmount = 1f,
                        RecruitmentBehaviorThreshold = 0.5f,
                        RecruitmentBehaviorCooldown = 1f,
                    },
                    Moods = new[]
                    {
                        Mood(1f, 1f, 0.5f, 1f),
                        Mood(0.5f, 1.5f, 0.5f, 1f),
                        Mood(1.5f, 0.5f, 1f, 1f),
                        Mood(0.5f, 1.5f, 0.5f, 1f),
                        Mood(1.5f, 0.5f, 0.5f, 1f),
                        Mood(0.5f, 0.5f, 1.5f, 1f),
                    },
                    FallbackMood = Mood(1.5f, 0.5f, 0.5f, 0.5f),
                },
            };
        }

        /// <summary>
        /// The arguments are positional, so putting them in a different order at a call site
        /// silently swaps weights between fields.
        /// </summary>
        private static Adventure.AdventureAiSettings.CommanderSettings.CommanderMood Mood(float gather, float offend, float defend, float recruit)
        {
            return new Adventure.AdventureAiSettings.CommanderSettings.CommanderMood
            {
                Gather = gather,
                Offend = offend,
                Defend = defend,
                Recruit = recruit,
            };
        }
    }
}
