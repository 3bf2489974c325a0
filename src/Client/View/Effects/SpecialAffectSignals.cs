using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>
    /// Lets game logic ask for a special effect at a world position without knowing the view:
    /// each signal is raised to listeners and, where a special effects manager runs, played by it.
    /// </summary>
    public class SpecialAffectSignals
    {
        private readonly ISpecialEffectsManager _effectsManager;

        public SpecialAffectSignals([InjectOptional] ISpecialEffectsManager effectsManager = null)
        {
            _effectsManager = effectsManager;
        }

        /// <summary>Raised for each signal, with the effect id and the world position.</summary>
        public event Action<ushort, Vector3> OnSignal;

        public void Signal(ushort effectId, Vector3 worldPosition)
        {
            OnSignal?.Invoke(effectId, worldPosition);
            _effectsManager?.Apply(effectId, worldPosition);
        }
    }
}
