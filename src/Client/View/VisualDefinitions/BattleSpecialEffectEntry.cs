using System;
using UnityEngine;

namespace SongsOfConquest.Client.View.VisualDefinitions
{
    /// <summary>
    /// A battle special effect chosen in the editor, by id. A new entry is id 1, the effect that
    /// shows nothing.
    /// </summary>
    [Serializable]
    public class BattleSpecialEffectEntry : ISpecialEffectEntry
    {
        public const ushort NoEffectId = 1;

        [SerializeField] private ushort _id = NoEffectId;

        public BattleSpecialEffectEntry()
        {
        }

        public ushort Id => _id;
    }
}
