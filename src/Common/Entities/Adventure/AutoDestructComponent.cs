/*
 * Holds the settings read by the server and client auto-destruct components. The overridable data
 * holds a type, defaulting to Turns, and a remaining time of 3. The static data holds an optional
 * special effect. Both are copied from the blueprint's inspector fields.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class AutoDestructComponent : AbstractMapEntityComponentBlueprint
    {
        [SerializeField]
        private AutoDestructType _type = AutoDestructType.Turns;
        
        [SerializeField]
        private int _timeLeft = 3;
        
        [Space]
        [SerializeField]
        private bool _useSpecialEffect;
        [SerializeField]
        private AdventureSpecialEffectType _specialEffect;

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            // When the effect is turned off, 0 is stored whatever effect was selected in the
            // inspector.
            return new AutoDestructComponentStaticData
            {
                SpecialEffect = _useSpecialEffect ? (ushort) _specialEffect : (ushort)0
            };
        }

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            // Builds new data from the inspector values on each call, so editing one placement's
            // data does not change the blueprint's fields.
            return new AutoDestructComponentOverridableData
            {
                Type = _type,
                TimeLeft = _timeLeft
            };
        }

        public override Type ServerComponentType => typeof(ServerAutoDestructComponent);
        public override Type ClientComponentType => typeof(ClientAutoDestructComponent);
    }

    [Serializable]
    public class AutoDestructComponentStaticData : IMapEntityComponentStaticData
    {
        /// <summary>
        /// The effect enum value cast to ushort, or 0 when the effect is disabled.
        /// </summary>
        public UInt16 SpecialEffect;
    }

    [Serializable]
    public class AutoDestructComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/AutoDestruct/Type")]
        public AutoDestructType Type = AutoDestructType.Turns; 

        [LevelEditor("LevelEditor/AutoDestruct/TimeLeft")]
        public int TimeLeft = 3;
    }
}
