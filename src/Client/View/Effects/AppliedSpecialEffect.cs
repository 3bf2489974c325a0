using System.Collections.Generic;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>
    /// One special effect asked for: which effect, on which targets, flipped or not, when it
    /// started, and the Async that completes when it has played.
    /// </summary>
    public class AppliedSpecialEffect
    {
        public AppliedSpecialEffect(SpecialEffectBlueprint blueprint, IReadOnlyList<ISpecialEffectTarget> targets, bool flip, float startTime)
        {
            Blueprint = blueprint;
            Targets = targets;
            Flip = flip;
            StartTime = startTime;
            Completion = new Async();
        }

        public SpecialEffectBlueprint Blueprint { get; }
        public ushort Id => Blueprint.Id;
        public IReadOnlyList<ISpecialEffectTarget> Targets { get; }
        public bool Flip { get; }
        public float StartTime { get; }
        public Async Completion { get; }
        public bool DamageDone { get; set; }
        public bool Removed { get; set; }
    }
}
