/*
 * Applies or removes one modifier starting from an origin node, with a change set passed in.
 * Propagation states the handler's propagation kind.
 */
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Server.Bacterias
{
    public interface IModifierHandler
    {
        BacteriaPropagation Propagation { get; }

        void ApplyModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet);
        void RemoveModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet);
    }
}
