/*
 * Builds fresh adventure state objects for teams, commanders, troops and artifacts from lookup
 * data. Each creator takes an id generator and calls it once for the new object and once per
 * bacteria attached, so every bacteria gets its own id. Commanders merge definition and extra
 * skills, cap their levels and collect bacterias from a generic base, spawn point, specializations
 * and skills. Troops are built from faction unit definitions, and client cheat settings can
 * override their stats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Analytics;
using Fennelia.Networking;
using Fennelia.UtilityAI.DevTools;
using Fennelia.Utilities;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Client.Settings;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Global {
    public class AdventureStateFactory : IAdventureStateFactory {
        private readonly IFactionLookup _factionLookup;
        private readonly IWielderLookup _wielderLookup;
        private readonly ITeamColorManifest _teamColorManifest;
        private readonly ISkillLookup _skillLookup;
        private readonly IArtifactLookup _artifactLookup;
        private readonly IClientSettings _clientSettings;

        public AdventureStateFactory(
            IFactionLookup factionLookup,
            IWielderLookup wielderLookup,
            ITeamColorManifest teamColorManifest,
            ISkillLookup skillLookup,
            IArtifactLookup artifactLookup,
            IClientSettings clientSettings)
        {
            _factionLookup = factionLookup;
            _wielderLookup = wielderLookup;
            _teamColorManifest = teamColorManifest;
            _skillLookup = skillLookup;
            _artifactLookup = artifactLookup;
            _clientSettings = clientSettings;
        }

        /// <summary>
        /// Resources default to an empty TeamResourcesState when none are given; the commander
        /// population cap defaults to 9.
        /// </summary>
        public ITeamState CreateTeam(int id, int colorIndex, int factionIndex, string name, ITeamResourcesState startingResources = null,int commanderPopulationCap = 9) {
            var colorCollection = _teamColorManifest.GetTeamColor(colorIndex);

            var state = new TeamState(id, colorCollection, colorIndex, factionIndex, name) {
                Resources = startingResources ?? new TeamResourcesState(),
            };
            
            // The cap is set as the stat's max value, overriding any default in TeamState.
            state.Stats.CommanderPopulationCap.OverwriteMaxValue(commanderPopulationCap);

            return state;
        }

        /// <summary>
        /// The commander's own id is drawn from the generator before any bacteria ids.
        /// </summary>
        public ICommanderState CreateCommander(
            int teamId,
            int teamFactionIndex,
            CommanderReference reference,
            GameMode gameMode,
            Func<int> generateUniqueIDMethod,
            int birthNumber = 0,
            SkillReference[] forceSkills = null,
            SkillReference[] additionalSkills = null,
            ICommanderStats forceStats = null,
            Entities.Adventure.SpawnPointBacteriaDef[] additionalBacterias = null) {
            var definition = _wielderLookup.Get(reference);
            var state = new CommanderState(
                generateUniqueIDMethod.Invoke(), birthNumber: birthNumber) {
                DefinitionFactionIndex = definition.FactionIndex,
                TeamFactionIndex = teamFactionIndex,
                TeamId = teamId,
                InternalState = CommanderInternalState.Default,
            };
            
            var isBattle = gameMode == GameMode.Battle;
            // Forced stats and skills win over the definition; otherwise battle mode uses the
            // definition's battle-only sets.
            var stats = forceStats ?? (isBattle ? definition.BattleOnlyStats : definition.Stats);
            var skills = forceSkills ?? (isBattle ? definition.BattleOnlySkills : definition.Skills);
            state.Stats = stats.GetCopy();

            state.MovesTaken = 0f;

            List<SkillReference> combinedSkills = new List<SkillReference>();
            
            if (skills != null) {
                combinedSkills.AddRange(skills);
            }
            
            if (additionalSkills != null) {
                // Extra skills replace definition skills of the same type instead of adding to
                // them: base A level 2 with extra A level 1 gives A level 1.
                combinedSkills.RemoveAll(x => additionalSkills.Any(y => y.Skill == x.Skill));
                combinedSkills.AddRange(additionalSkills);
            }
            
            List<SkillReference> finalSkills = new List<SkillReference>();
            // Duplicates left after the merge, such as two extra entries for one skill, are summed
            // per skill type.
            var combinedTypesDict = combinedSkills.GroupBy(x => x.Skill).ToDictionary(x => x.Key, y => y.ToList());
            foreach (var kvp in combinedTypesDict) {
                var summedLevels = kvp.Value.Sum(x => x.Level);

                // Two A entries at level 2 each sum to 4; with a max level of 3 the commander gets
                // A level 3.
                var cappedLevel = Math.Min(_skillLookup.GetMaxLevel(kvp.Key), summedLevels);
                finalSkills.Add(new SkillReference(kvp.Key, cappedLevel));
            }

            state.Skills = finalSkills;
            
            // Every commander starts with one permanent GenericCommander bacteria ahead of the
            // spawn point, specialization and skill bacterias.
            state.Bacterias = new List<BacteriaReference>() {
                new(generateUniqueIDMethod.Invoke(), BacteriaTypes.GenericCommander, new BacteriaDuration(BacteriaDurationType.Permanent),
                    new BacteriaCasterInformation {
                        ScalingLevel = state.Level,
                        SpellDamagePowerPercent = state.Stats.SpellDamagePowerPercent.GetValue()
                    })
            };

            // Spawn point bacterias keep their own type and a copied duration but take the
            // commander's level and spell power as caster information.
            if (additionalBacterias != null) {
                foreach (var bacteria in additionalBacterias) {
                    state.Bacterias.Add(new BacteriaReference(generateUniqueIDMethod.Invoke(), 
                        bacteria.BacteriaType, bacteria.Duration.Copy(),                        new BacteriaCasterInformation {
                            ScalingLevel = state.Level,
                            SpellDamagePowerPercent = state.Stats.SpellDamagePowerPercent.GetValue()
                        }));
                }
            }

            // Specializations from the definition are turned into bacterias with their configured
            // duration type and length.
            if (definition.Specializations != null && definition.Specializations.Length > 0) {
                foreach (var bacteria in definition.Specializations) {
                    state.Bacterias.Add(new BacteriaReference(generateUniqueIDMethod.Invoke(), 
                        bacteria.BacteriaType, new BacteriaDuration(bacteria.DurationType, bacteria.DurationLength),
                        new BacteriaCasterInformation {
                            ScalingLevel = state.Level,
                            SpellDamagePowerPercent = state.Stats.SpellDamagePowerPercent.GetValue()
                        }));
                }
            }

            state.Reference = reference;

            // Skill bacterias come from the final capped skill list, so they match the level
            // actually granted.
            for (int i = 0; i < state.Skills.Count; i++) {
                var skill = state.Skills[i];
                var bacts = _skillLookup.GetBacteriasForSkill(skill);
                for (int j = 0; j < bacts.Count; j++) {
                    var bact = bacts[j];
                    state.Bacterias.Add(new BacteriaReference(generateUniqueIDMethod.Invoke(), bact.Type,
                        new BacteriaDuration(bact.Duration.Type, bact.Duration.Duration),
                        new BacteriaCasterInformation {
                            ScalingLevel = state.Level,
                            SpellDamagePowerPercent = state.Stats.SpellDamagePowerPercent.GetValue()
                        }));
                }
            }

            return state;
        }

        /// <summary>
        /// Returns null when the faction lookup has no unit definition, so callers must handle a
        /// missing troop.
        /// </summary>
        public ITroopState CreateTroop(int teamId, int parentId, int factionIndex, int unitIndex,
            int size, TroopUpgradeType upgradeType,
            Func<int> generateUniqueIDMethod, bool capSizeToDefaultDefinition = false) {

            // An index of -1 picks at random; the unit is then picked within that chosen faction.
            if (factionIndex == -1)
            {
                factionIndex = _factionLookup.GetRandomFactionIndex();
            }

            if (unitIndex == -1)
            {
                unitIndex = _factionLookup.GetRandomUnitIndex(factionIndex);
            }

            // forceChanged signals the lookup could not honour the requested upgrade, and the
            // stored reference then uses Vanilla.
            var def = _factionLookup.GetUnit(factionIndex, unitIndex, upgradeType, out var forceChanged);
            if (def != null) {

                if (capSizeToDefaultDefinition) {
                    // Clamps to 1 up to the definition's max troop size: 0 becomes 1 and 50 with a
                    // max of 30 becomes 30.
                    size = Mathf.Clamp(size,1,def.Stats.MaxTroopSize.GetValue());
                }
                
                var state = new TroopState(generateUniqueIDMethod.Invoke()) {
                    TeamId = teamId,
                    Reference = new TroopReference(factionIndex, unitIndex, size, forceChanged ? TroopUpgradeType.Vanilla :
                        upgradeType),
                    Bacterias = new List<BacteriaReference>(),
                    Stats = def.Stats.GetCopy()
                };

                // The requested size overrides the definition's, and the per-turn action counters
                // all start at 1.
                state.Stats.Size = size;
                state.Stats.Attacks.Overwrite(1);
                state.Stats.Retaliations.Overwrite(1);
                state.Stats.AttacksOfOpportunity.Overwrite(1);

                // The parent is always recorded as a commander, whatever parentId refers to.
                state.SetParent(parentId, TroopParentType.Commander);
                
                for (int i = 0; i < def.Bacterias.Length; i++) {
                    var bacteria = def.Bacterias[i];
                    // Each definition bacteria gets a fresh id so troops of the same unit do not
                    // share bacteria ids.
                    state.Bacterias.Add(bacteria.Copy(generateUniqueIDMethod.Invoke()));
                }
                
                // Cheat settings raise movement to twice the default battle map width and
                // initiative to 9999.
                if(_clientSettings.Cheats.GiveTroopsMuchMovementAndInitiative) {
                    state.Stats.Movement.Overwrite(Constants.Battle.DEFAULT_MAP_SIZE.x * 2);
                    state.Stats.Initiative.Overwrite(9999);
                }

                // Damage cheat sets both damage bounds and both attack offenses to 9999.
                if (_clientSettings.Cheats.GiveTroopsMuchDamage) {
                    state.Stats.Damage.Overwrite(new MinMax(9999, 9999));
                    state.Stats.RangedAttack.Offense.Overwrite(9999);
                    state.Stats.MeleeAttack.Offense.Overwrite(9999);
                }
                
                return state;
            }

            return null;
        }

        /// <summary>
        /// Artifacts start unowned, with position and equipped slot taken from the reference.
        /// </summary>
        public IArtifactState CreateArtifact(ArtifactReference reference, Func<int> generateUniqueIDMethod) {
            var state = new ArtifactState(generateUniqueIDMethod.Invoke(), reference.type) {
                OwnerId = -1,
                PositionIndex = reference.positionIndex,
                EquippedInSlot = reference.equippedInSlot
            };

            var artifact = _artifactLookup.GetDefinition(reference.type);

            List<ArtifactBacteriaRef> bacterias = artifact.Bacterias;

            // Each definition bacteria becomes a new bacteria with its own id; caster information
            // carries only the artifact's level.
            for (int i = 0; i < bacterias.Count; i++) {
                ArtifactBacteriaRef artifactBacteriaRef = bacterias[i];
                state.Bacterias.Add(new BacteriaReference(generateUniqueIDMethod.Invoke(), artifactBacteriaRef.BacteriaType,
                    new BacteriaDuration(artifactBacteriaRef.Duration.Type, artifactBacteriaRef.Duration.Duration),
                    new BacteriaCasterInformation {
                        ScalingLevel = state.Level
                    }));
            }
            
            return state;
        }
    }
}
