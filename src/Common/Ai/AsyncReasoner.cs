/*
 * Adds settings and pooling hooks to the library's async reasoner. Once injection finishes,
 * Initialize copies the per-frame option minimum and the break-on provider from the processing
 * settings, and it copies them again whenever those settings change. Before each round of decision
 * gathering it recycles the shared AI pool, unless a subclass turns RecyclePools off. Dispose
 * removes both handlers, so it is meant to pair with a prior Initialize.
 */
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using System;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// A basic reasoner made for AI for a given adventure
    /// </summary>
    public class AsyncReasoner<T> : AsyncBasicReasoner<T>, IDisposable
    {
        /// <summary>
        /// do we recycle the pools after each reasoning step completes?
        /// </summary>
        public virtual bool RecyclePools => true;

        [Inject]
        private IAiPool _pool;

        [Inject]
        private IAiSettings _settings;

        protected AsyncReasoner(IAsyncTaskProcessor taskProcessor)
            : base(taskProcessor)
        {
        }

        protected AsyncReasoner(IAsyncTaskProcessor taskProcessor, IList<IAiOptionProvider<T>> optionProviders)
            : base(taskProcessor, optionProviders)
        {
        }

        /// <summary>
        /// Zenject calls this after it injects the fields, so _settings and _pool are already set
        /// when it runs.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            SetMinNumOptionsPerFrame();
            SetProviderToBreakOn();

            _settings.Processing.OnChanged += HandleProcessingSettingsChanged;
            OnBeforeDecisionsGathered += HandleBeforeDecisionsGathered;
        }

        public void Dispose()
        {
            _settings.Processing.OnChanged -= HandleProcessingSettingsChanged;
            OnBeforeDecisionsGathered -= HandleBeforeDecisionsGathered;
        }

        private void HandleProcessingSettingsChanged()
        {
            SetMinNumOptionsPerFrame();
            SetProviderToBreakOn();
        }

        private void SetMinNumOptionsPerFrame()
        {
            MinNumOptionsPerFrame = _settings.Processing.MinNumOptionsPerFrame;
        }

        private void SetProviderToBreakOn()
        {
            ProviderToBreakOn = _settings.Processing.ProviderToBreakOn;
        }

        private void HandleBeforeDecisionsGathered()
        {
            // When false, pooled objects from earlier steps stay in use across gatherings.
            if (RecyclePools)
            {
                _pool.Recycle();
            }
        }
    }
}
