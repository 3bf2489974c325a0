/*
 * Describes one bacteria instance: it is wired to its graph node, reference and effect path,
 * initialized with a change set, and reacts to battle and adventure events. It reports flags for
 * update, deletion, globals and dynamic data. It can apply global or inheritance modifiers, or
 * remove them all.
 */
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Server.Bacterias
{
    public interface IBacteria
    {
        bool IsEnabled { get; set; }

        /// <summary>
        /// Node, BacteriaReference and EffectPath are write-only, so callers cannot read them back
        /// through this interface.
        /// </summary>
        IBacteriaSystemNode Node { set; }

        BacteriaReference BacteriaReference { set; }

        string EffectPath { set; }

        bool IsFlaggedForUpdate { get; }
        bool IsFlaggedForDeletion { get; }
        bool ContainsGlobals { get; }
        bool IsBasedOnDynamicData { get; }

        void Initialize(IBacteriaSystemChangeSet changeSet);
        void Dispose();

        void ApplyGlobalModifiers();
        void ApplyInheritanceModifiers();
        void RemoveAllModifiers();

        void OnBacteriaBattleEvent(BacteriaBattleEventType type, object args);
        void OnBacteriaAdventureEvent(BacteriaAdventureEventType type, object args);
    }
}
