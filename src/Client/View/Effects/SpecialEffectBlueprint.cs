using System;
using SongsOfConquest.Client.View.VisualDefinitions;

namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>
    /// The description of one special effect: its id and name, whether it loops until removed,
    /// and how long it plays (seconds; its damage lands at DamageDelay).
    /// </summary>
    [Serializable]
    public class SpecialEffectBlueprint : ISpecialEffectEntry
    {
        public ushort EffectId;
        public string Name;
        public bool IsLooping;
        public float Duration;
        public float DamageDelay;

        public SpecialEffectBlueprint()
        {
        }

        public SpecialEffectBlueprint(ushort id)
        {
            EffectId = id;
            Name = id.ToString();
        }

        public ushort Id => EffectId;
    }
}
