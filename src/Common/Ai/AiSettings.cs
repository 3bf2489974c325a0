using Zenject;

namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// Holds per-frame processing limits for the AI. Every setter raises OnChanged, so listeners
    /// see each individual change, including the two raised during construction.
    /// </summary>
    public class ProcessingSettings
    {
        private int _minNumConsiderationsPerFrame;

        private int _minNumOptionsPerFrame;

        private System.Type _providerToBreakOn;

        public System.Action OnChanged { get; set; }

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

        public ProcessingSettings()
        {
            // Defaults are applied through the setters, so OnChanged fires here too, but it has no
            // subscribers yet at this point.
            MinNumConsiderationsPerFrame = 5;

            MinNumOptionsPerFrame = 3;
        }
    }

    /// <summary>
    /// Default settings object. The two custom-settings flags are never set anywhere in this class.
    /// </summary>
    public class AiSettings : IAiSettings
    {
        private bool _hasCustomAdventureSettings = false;

        private bool _hasCustomBattleSettings = false;

        public ProcessingSettings Processing { get; set; } = new ProcessingSettings();

        [Zenject.Inject]
        public AiSettings()
        {
        }
    }
}
