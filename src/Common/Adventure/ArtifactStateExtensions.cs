/*
 * Works out what unequipping an artifact does to its wielder's troop formation. CanUnequip totals
 * the Command the artifact's bacterias grant and checks the reduced Command against the troop
 * count and formation indexes. ResortFormationIndexes runs that check for an artifact id and
 * returns ChangeTroopFormationCommand requests that pull troops down into free lower slots. An
 * unequipped artifact never needs a resort, so commands come back only while it is still equipped.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Troop;

namespace SongsOfConquest.Common.Adventure {
    public static class ArtifactStateExtensions {
        public static IEnumerable<ICommandRequest> ResortFormationIndexes(this int artifactId, ICommonAdventureFacade adventureFacade,
            IBacteriaLookup bacteriaLookup) {
            // A missing artifact is a caller error here and throws rather than returning an empty
            // result.
            var state = adventureFacade.Artifacts.Get(artifactId);
            if(state == null)
                throw new System.NullReferenceException($"Could not find an artifact with id {artifactId}");
            
            // Sort Formation Indexes
            var wielder = adventureFacade.Commanders.Get(state.OwnerId);
            // An artifact with no commander owner has no formation to fix.
            if (wielder == null)
                return System.Linq.Enumerable.Empty<ICommandRequest>();
            
            var allTroops = adventureFacade.Troops.GetForCommander(wielder.Id).ToList();
            var unequipResult = state.CanUnequip(bacteriaLookup, wielder, allTroops);
            if (!unequipResult.NeedsResort)
                return System.Linq.Enumerable.Empty<ICommandRequest>();
            
            var commands = new List<ICommandRequest>();
            // Troops at 0, 2 and 4: the troop at 4 finds 0 taken and 1 free and is moved to 1; the
            // troop at 2 finds the search already at 2 and stays, as does 0.
            var troopsOverFormationIndexes = allTroops.OrderByDescending(t => t.FormationIndex);
            int lowestFormationToCheck = 0;
            foreach (var overIndexTroop in troopsOverFormationIndexes) {
                var indexToCheck = overIndexTroop.FormationIndex;
                bool foundReplacement = false;
                while (!foundReplacement && lowestFormationToCheck < indexToCheck) {
                    if (!allTroops.Any(t => t.FormationIndex == lowestFormationToCheck)) {
                        commands.Add(new ChangeTroopFormationCommand.Request(overIndexTroop.Id, lowestFormationToCheck, wielder.Id, TroopParentType.Commander));
                        foundReplacement = true;
                    }
                    // Advancing after a match stops the slot just assigned from being handed out
                    // again, because allTroops still holds the old indexes.
                    lowestFormationToCheck++;
                }
            }

            return commands;
        }
        
        /// <summary>
        /// Returns whether the artifact can come off without leaving more troops than Command
        /// allows, and whether formation indexes must then be compacted.
        /// </summary>
        public static CanUnequipResult CanUnequip(this IArtifactState state, IBacteriaLookup bacteriaLookup, ICommanderState commanderState, IEnumerable<ITroopState> 
        allTroopsForWielder) {
            if(!state.IsEquipped)
                return new CanUnequipResult {
                    CanUnequip = true,
                    NeedsResort = false
                };
            
            // Only CommanderCommand modifiers count; a negative total would raise Command after
            // unequipping.
            int commandModificationOfThisArtifact = 0;
            foreach (var bacteria in state.Bacterias) {
                var information = bacteriaLookup.GetInformation(bacteria.BacteriaType);
                foreach (var modifier in information.ModifierData) {
                    if (modifier.Type == BacteriaModifierType.CommanderCommand)
                        commandModificationOfThisArtifact += modifier.AmountToAdd;
                }
            }

            if (commandModificationOfThisArtifact == 0)
                return new CanUnequipResult {
                    CanUnequip = true,
                    NeedsResort = false
                };

            // The unrestricted value is used so the comparison is against the raw Command minus
            // this artifact's share.
            var newUnrestrictedCommand = commanderState.Stats.Command.GetUnrestrictedValue() - commandModificationOfThisArtifact;

            var troopCount = 0;

            bool needsResort = false;
            foreach (var troopState in allTroopsForWielder) {
                // Valid indexes run from 0 to newUnrestrictedCommand - 1, so anything higher falls
                // outside the reduced formation.
                if (troopState.FormationIndex > newUnrestrictedCommand - 1) {
                    needsResort = true;
                }

                troopCount++;
            }

            // Command 5 with an artifact granting +2 leaves 3: troops at 0, 1 and 4 can unequip
            // but need a resort; a fourth troop blocks unequipping, and NeedsResort is then false.
            var canUnequip = newUnrestrictedCommand >= troopCount;

            var result = new CanUnequipResult {
                CanUnequip = canUnequip,
                NeedsResort = canUnequip && needsResort
            };

            return result;
        }
    }
}
