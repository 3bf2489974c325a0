/*
 * Hands a configured list of bacterias to the adventure troops that belong to whatever owns this
 * bacteria, which may be a team, a single troop, a commander, an equipped artifact or an enabled
 * research, and takes them off again. Each child bacteria is added with this bacteria's reference
 * as its parent, and that ParentId link is how later code finds existing children to skip or
 * remove. Enabling adds children to each matching troop that lacks them, and disabling removes all
 * children. Adventure events keep the set current as troops are added, change parent, or the
 * owning artifact changes owner. All changes are queued on BacteriaSystemChangeSet rather than
 * applied directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.Bacterias;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Server.Bacterias
{
    public class ApplyOnTroopsBacteria : AbstractBacteria
    {
        // =====================================================================
        // Members
        // =====================================================================
        private ApplyOnTroopsBacteriaInstaller.Settings _settings;
        /// <summary>
        /// Adventure facade used for the round, team lookups, troop queries and partnership checks.
        /// </summary>
        private ICommonAdventureFacade _adventureFacade;

        // =====================================================================
        // Public Properties
        // =====================================================================
        public override bool ContainsGlobals => false;
        public override bool IsBasedOnDynamicData => false;

        // =====================================================================
        // Constructor & Destructor
        // =====================================================================
        public ApplyOnTroopsBacteria(ApplyOnTroopsBacteriaInstaller.Settings settings, ICommonAdventureFacade adventureFacade)
            : base()
        {
            _settings = settings;
            _adventureFacade = adventureFacade;
        }

        // =====================================================================
        // Public Methods
        // =====================================================================
        public override void ApplyGlobalModifiers() { }
        public override void ApplyInheritanceModifiers() { }
        public override void RemoveAllModifiers() { }
        protected override int GetCurrentRoundNumber()
        {
            // The round comes from the adventure team turn order, not from a battle queue.
            return _adventureFacade.Teams.CurrentRound;
        }
        protected override int GetTeamIdForOwner()
        {
            return _adventureFacade.Bacterias.GetTeamIdForOwner(RegisteredOwner);
        }
        protected override void HandleBacteriaBattleEvent(BacteriaBattleEventType type, object args) { }
        /// <summary>
        /// Only three adventure events matter and the rest fall through the switch; troop-added
        /// args are cast with 'as', the other two payloads with direct casts that throw on a wrong
        /// type.
        /// </summary>
        protected override void HandleBacteriaAdventureEvent(BacteriaAdventureEventType type, object args)
        {
            switch (type)
            {
                case BacteriaAdventureEventType.AdventureTroopAdded:
                    HandleTroopAdded(args as AddTroopCommand.Response);
                    break;
                case BacteriaAdventureEventType.AdventureTroopMovedToAnotherParent:
                    HandleTroopMoved((AdventureTroopMovedPayload)args);
                    break;
                case BacteriaAdventureEventType.AdventureArtifactChangeOwner:
                    HandleArtifactChangeOwner((AdventureArtifactChangeOwnerPayload)args);
                    break;
            }
        }
        /// <summary>
        /// Enabling and disabling mirror each other: enabling hands out children, disabling pulls
        /// back every child that names this bacteria as parent.
        /// </summary>
        protected override void HandleEnabled()
        {
            AddBacterias();
        }
        protected override void HandleDisabled()
        {
            RemoveBacterias();
        }
        // =====================================================================
        // Private Methods
        // =====================================================================
        private void HandleArtifactChangeOwner(AdventureArtifactChangeOwnerPayload payload)
        {
            // Reacts only when the artifact that changed owner is this bacteria's owner. Removing
            // first and then re-adding moves the children from the old commander's troops to the
            // new commander's; if the owner is disabled the troops are left without children.
            if (RegisteredOwner.Id == payload.ArtifactId)
            {
                RemoveBacterias();
                if (RegisteredOwner.IsEnabled)
                {
                    AddBacterias();
                }
            }
        }
        private void HandleTroopMoved(AdventureTroopMovedPayload movedPayload)
        {
            var movedTroopState = _adventureFacade.Troops.Get(movedPayload.TroopId);
            var teamId = GetTeamIdForOwner(RegisteredOwner);
            // Only troops of a team partnered with the owner's team are handled, since only those
            // can enter or leave the owner's troop set here.
            if (_adventureFacade.Teams.IsInPartnership(movedTroopState.TeamId, teamId))
            {
                // A partnered troop that is no longer among the owner's troops loses every child
                // whose ParentId is this bacteria, batched into one remove request.
                if (!GetAllTroopsForOwner().Contains(movedTroopState))
                {
                    var removedBacteria = new List<RemoveAdventureBacteriaCommand.Mapping>();
                    foreach (var reference in movedTroopState.Bacterias)
                    {
                        if (reference.ParentId == _bacteriaReference.Id)
                        {
                            removedBacteria.Add(new RemoveAdventureBacteriaCommand.Mapping()
                            {
                                StateId = movedTroopState.Id,
                                StateTypeName = movedTroopState.GetType().AssemblyQualifiedName,
                                BacteriaReference = reference
                            }
                            );
                        }
                    }
                    BacteriaSystemChangeSet.AddRequest(new RemoveAdventureBacteriaCommand.Request(removedBacteria));
                }
                else
                {
                    // A troop now among the owner's troops gets the full list only if it holds no
                    // child yet, so a repeated move does not stack duplicates.
                    if (movedTroopState.Bacterias.All(x => x.ParentId != _bacteriaReference.Id))
                    {
                        foreach (var bacteria in _settings.Bacterias)
                        {
                            ApplyBacteriaToTroop(movedTroopState, bacteria);
                        }
                    }
                }
            }
        }
        private void HandleTroopAdded(AddTroopCommand.Response addTroopResponse)
        {
            // Picks the added troop only if it is one of the owner's troops and carries no child
            // from this bacteria yet; a troop added outside the owner's set gives null and nothing
            // is applied.
            var affectedTroop = GetAllTroopsForOwner().FirstOrDefault(x => x.Id == addTroopResponse.Troop.Id && x.Bacterias.All(y => y.ParentId != _bacteriaReference.Id));
            if (affectedTroop != null)
            {
                foreach (var bacteria in _settings.Bacterias)
                {
                    ApplyBacteriaToTroop(affectedTroop, bacteria);
                }
            }
        }
        private void AddBacterias()
        {
            // The ParentId check makes enabling repeatable: a troop that already carries any child
            // is skipped as a whole, so the list is never applied twice to the same troop.
            var allTroops = GetAllTroopsForOwner().Where(x => x.Bacterias.All(y => y.ParentId != _bacteriaReference.Id));
            foreach (var troop in allTroops)
            {
                foreach (var bacteria in _settings.Bacterias)
                {
                    ApplyBacteriaToTroop(troop, bacteria);
                }
            }
        }
        private void ApplyBacteriaToTroop(ITroopState troop, SerializableBacteriaDef bacteriaToAdd)
        {
            // Example: ShowFullEffectsInTooltip false with two filters gives true;
            // ShowFullEffectsInTooltip true, or an empty filter list, gives false. The flag is
            // passed on to the filter check.
            var isBasedOnDynamicData = !_settings.ShowFullEffectsInTooltip && _settings.Filters.Count > 0;

            // Troops outside the filters get nothing; team and unit-type tests inside the filters
            // are answered by IsInTheSameTeam and GetIsTroopOfType below.
            if (!AbstractModifierHandler.IsWithinFilter(RegisteredOwner, troop, isBasedOnDynamicData, _settings.Filters, _settings.FilterEvaluation, IsInTheSameTeam, GetIsTroopOfType))
            {
                return;
            }
            // The child is registered under the troop's runtime type with default caster
            // information and this bacteria's reference as parent, which the ParentId lookups
            // elsewhere depend on.
            BacteriaSystemChangeSet.AddBacteria(troop.Id, troop.GetType(), bacteriaToAdd.BacteriaType, new BacteriaDuration(bacteriaToAdd.DurationType, bacteriaToAdd.DurationLength), new BacteriaCasterInformation(), _bacteriaReference);
        }
        private void RemoveBacterias()
        {
            // Searches every adventure troop rather than only the owner's current ones, so
            // children are also found on troops that have since left the owner's set; one remove
            // request is queued per affected troop.
            var troops = _adventureFacade.Troops.All.Where(x => x.Bacterias.Any(y => y.ParentId == _bacteriaReference.Id));
            foreach (var troop in troops)
            {
                var removedBacteria = new List<RemoveAdventureBacteriaCommand.Mapping>();
                foreach (var reference in troop.Bacterias)
                {
                    if (reference.ParentId == _bacteriaReference.Id)
                    {
                        removedBacteria.Add(new RemoveAdventureBacteriaCommand.Mapping()
                        {
                            StateId = troop.Id,
                            StateTypeName = troop.GetType().AssemblyQualifiedName,
                            BacteriaReference = reference
                        }
                            );
                    }
                }
                BacteriaSystemChangeSet.AddRequest(new RemoveAdventureBacteriaCommand.Request(removedBacteria));
            }
        }
        private int GetTeamIdForOwner(IBacteriaOwner owner)
        {
            return _adventureFacade.Bacterias.GetTeamIdForOwner(owner);
        }
        private bool GetIsTroopOfType(IBacteriaOwner owner, TroopReference troopRef)
        {
            var troop = _adventureFacade.Troops.Get(owner.Id);
            // True only when the owner is itself the troop stored under its Id (same reference)
            // and faction, unit and upgrade all match the given troop reference.
            if (troop != null && ReferenceEquals(owner, troop) && troop.Reference.FactionIndex == troopRef.FactionIndex && troop.Reference.UnitIndex == troopRef.UnitIndex && troop.Reference.UpgradeType == troopRef.UpgradeType)
            {
                return true;
            }
            return false;
        }
        private bool IsInTheSameTeam(IBacteriaOwner originOwner, IBacteriaOwner other)
        {
            var originOwnerTeamId = GetTeamIdForOwner(originOwner);
            var otherOwnerTeamId = GetTeamIdForOwner(other);
            // A team id of -1 on either side yields false, even when both sides are -1.
            if (originOwnerTeamId == -1 || otherOwnerTeamId == -1)
            {
                return false;
            }
            return originOwnerTeamId == otherOwnerTeamId;
        }
        private IEnumerable<ITroopState> GetAllTroopsForOwner()
        {
            // Owner types are tried in order, team, troop, commander, artifact, research, and the
            // first match decides the troop set.
            var asTeam = RegisteredOwner as ITeamState;
            if (asTeam != null)
            {
                return _adventureFacade.Troops.GetForTeam(asTeam.Id);
            }

            var asTroop = RegisteredOwner as ITroopState;
            if (asTroop != null)
            {
                return new[] { asTroop };
            }

            var asCommander = RegisteredOwner as ICommanderState;
            if (asCommander != null)
            {
                return _adventureFacade.Troops.GetForCommander(asCommander.Id);
            }

            var asEquipment = RegisteredOwner as IArtifactState;
            if (asEquipment != null)
            {
                // An artifact contributes troops only while both equipped and assigned; its
                // OwnerId is then used as a commander id.
                if (!asEquipment.IsEquipped || !asEquipment.IsAssigned)
                {
                    return new ITroopState[0];
                }
                return _adventureFacade.Troops.GetForCommander(asEquipment.OwnerId);
            }

            var asResearch = RegisteredOwner as IResearchState;
            if (asResearch != null)
            {
                // A research contributes troops only while enabled and with an OwnerId other than
                // -1; that OwnerId is then used as a team id.
                if (!asResearch.IsEnabled || asResearch.OwnerId == -1)
                {
                    return new ITroopState[0];
                }
                return _adventureFacade.Troops.GetForTeam(asResearch.OwnerId);
            }

            // Any other owner type throws, so a new owner kind needs its own branch above.
            throw new InvalidOperationException(string.Format("Cannot use apply on troops bacteria on {0}. Code is needed!", RegisteredOwner.GetType()));
        }
    }
}
