/*
 * Serializable set of bacteria modifier changes aimed at one target, identified by id and type
 * name, where each Change pairs a modifier with its change type.
 */
using System;
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Common.Bacterias
{
    [Serializable]
    public class ModifierChangeSet
    {
        public int TargetId;
        public string TargetTypeName;
        public Change[] Changes;

        [Serializable]
        public class Change
        {
            public BacteriaModifier Modifier;
            public BacteriaModifierChangeType ChangeType;
        }
    }
}
