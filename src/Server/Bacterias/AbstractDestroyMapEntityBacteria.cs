/*
 * Base class for bacteria that remove a map entity. Disabling the bacteria asks the subclass to
 * destroy the owning entity. SelfDestruct lets a subclass queue removal of the bacteria itself.
 * Globals, modifiers and adventure and battle events are all no-ops here.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Server.Bacterias
{
    public abstract class AbstractDestroyMapEntityBacteria : AbstractBacteria
    {
        protected abstract void DestroyMapEntity(int entityId);
        protected override void HandleDisabled()
        {
            // The owner's id is the entity to destroy, so when this bacteria is disabled, its
            // owner is what gets destroyed.
            DestroyMapEntity(RegisteredOwner.Id);
        }
        
        protected void SelfDestruct()
        {
            // Removal is queued in the change set, keyed by owner id, the owner's runtime type and
            // this bacteria's reference.
            BacteriaSystemChangeSet.RemoveBacteria(RegisteredOwner.Id, RegisteredOwner.GetType(), _bacteriaReference);
        }

        public override bool ContainsGlobals => false;
        public override bool IsBasedOnDynamicData => false;

        protected override void HandleBacteriaBattleEvent(BacteriaBattleEventType type, object args) { }
        protected override void HandleBacteriaAdventureEvent(BacteriaAdventureEventType type, object args) { }
        public override void ApplyGlobalModifiers() { }
        public override void ApplyInheritanceModifiers() { }
        public override void RemoveAllModifiers() { }
    }
}
