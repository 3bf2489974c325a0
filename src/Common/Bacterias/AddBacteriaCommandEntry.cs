/*
 * Serializable description of one bacteria to add to a game state object, which is identified by
 * id plus the assembly-qualified name of its type so the type can be recovered after
 * serialization.
 */
using System;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Common.Bacterias
{
    [Serializable]
    public class AddBacteriaCommandEntry
    {
        public int StateId;
        public string StateTypeName;
        public BacteriaTypes BacteriaType;
        public BacteriaDuration Duration;
        public BacteriaCasterInformation CasterInformation;
        public SpellTargetType TargetType;
        /// <summary>
        /// Stays -1 unless a caller sets it, because neither constructor assigns it.
        /// </summary>
        public int ParentID = -1;

        public AddBacteriaCommandEntry()
        {
        }

        /// <summary>
        /// Caster information and target type keep their defaults here; stateType must be non-null,
        /// because its AssemblyQualifiedName is read directly.
        /// </summary>
        public AddBacteriaCommandEntry(int stateId, Type stateType, BacteriaTypes bacteriaType,
            BacteriaDuration duration)
        {
            StateId = stateId;
            StateTypeName = stateType.AssemblyQualifiedName;
            BacteriaType = bacteriaType;
            Duration = duration;
        }

        public override string ToString()
        {
            return $"StateId: {StateId}. BacteriaType: {BacteriaType}";
        }
    }
}
