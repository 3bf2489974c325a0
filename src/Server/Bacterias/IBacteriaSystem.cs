/*
 * Owns the bacteria graph nodes and a change set, supports flagging a rebuild or rebuilding at
 * once, and gathers the current modifiers as change sets.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Server.Bacterias
{
    public interface IBacteriaSystem
    {
        IBacteriaSystemChangeSet ChangeSet { get; }
        List<IBacteriaSystemNode> AllNodes { get; }

        bool IsFlaggedToRebuild { get; }
        void FlagToRebuild();
        void Rebuild();
        void Clear();

        void HandleRemovedBacteria(BacteriaReference bacteriaRef);

        void SetupSystem();

        ModifierChangeSet[] GetAllModifiers();
    }
}
