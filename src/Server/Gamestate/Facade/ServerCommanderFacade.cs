/*
 * Creates commanders on the server, extending the common commander facade. Create returns a bare
 * commander state for a team. The public CreateInFull overloads and CreateStartingCommanderInFull
 * all route to the private CreateInFull. When transfer is requested, that method pulls experience,
 * skills, artifacts, troops and bacteria from the wielder vault or from the campaign's transferred
 * commanders. It falls back to spawn-point and definition data, raises the Command skill to fit
 * the army, applies the starting-army multiplier, the AI difficulty modifiers and a cheat setting,
 * and returns a payload with newly created artifact and troop states. The adventure state's
 * generator supplies the IDs for every commander, artifact, troop and copied bacteria.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Utilities;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Levels;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Spells;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using Random = Unity.Mathematics.Random;

#endregion

namespace SongsOfConquest.Server.Gamestate.Facade
{
    public class ServerCommanderFacade : CommonCommanderFacade, IServerCommanderFacade
    {
        private readonly IAdventureStateFactory _adventureStateFactory;
        private readonly IWielderVault _wielderVault;
        private readonly IClientSettings _clientSettings;
        private readonly ICommonLevelFacade _levelFacade;
        private readonly ISkillLookup _skillLookup;

        [Inject]
        public ServerCommanderFacade(IAdventureState adventureState,
            IAdventureStateFactory adventureStateFactory,
            IFactionLookup factionLookup,
            IWielderLookup wielderLookup,
            DiContainer container,
            ICacheManager cacheManager,
            IGameConfig config,
            IWielderVault wielderVault,
            IClientSettings clientSettings,
            ICommonLevelFacade levelFacade,
            IThreatLevelUtility threatLevelUtility,
            ISkillLookup skillLookup)
            : base(
                adventureState,
                cacheManager,
                factionLookup,
                wielderLookup,
                container,
                config,
                threatLevelUtility)
        {
            _adventureStateFactory = adventureStateFactory;
            _wielderVault = wielderVault;
            _clientSettings = clientSettings;
            _levelFacade = levelFacade;
            _skillLookup = skillLookup;
        }

        /// <summary>
        /// First throws if no team has teamId. The birth number is counted per team by the
        /// commander collection.
        /// </summary>
        public ICommanderState Create(int teamId, CommanderReference reference)
        {
            var factionIndex = _adventureState.Teams.First(x => x.Id == teamId).FactionIndex;
            return _adventureStateFactory.CreateCommander(teamId, factionIndex, reference, _adventureState.GameMode,
                _adventureState.GenerateUniqueId, _adventureState.Commanders.GetNextBirthNumber(teamId));
        }

        /// <summary>
        /// Builds an automatic spawn point at the given position with level 1, empty lists, vault
        /// load and save off, and facing right. It then creates the commander without transfer, so
        /// no vault or campaign data is used.
        /// </summary>
        public CommanderPayload CreateInFull(CommanderReference commanderReference, int teamId,
            Vector2Int spawnPosition,
            IAiAdventureDifficultySettings aiAdventureDifficultySettings, bool isRandom = false)
        {
            var spawnPoint = new CommanderSpawnPoint(
                string.Empty,
                CommanderSpawnPointType.Automatic,
                spawnPosition,
                commanderReference,
                new CommanderSpawnPoint.CommanderData(1, new List<SkillReference>(),
                    new List<ArtifactReference>(), new List<TroopReference>(), new List<SpawnPointBacteriaDef>()),
                new List<AiBehaviorReference>(),
                teamId,
                new List<CommanderTriggerData>(),
                string.Empty,
                new BattleMusic(),
                new BattleSurroundingReference(),
                new WielderVaultSettings {load = false, save = false},
                ArtworkDirection.Right);
            
            return CreateInFull(commanderReference, spawnPoint, aiAdventureDifficultySettings, false, isRandom);
        }

        /// <summary>
        /// Same as the spawn-point route below but with transfer enabled, so vault or campaign data
        /// can override the spawn point's data.
        /// </summary>
        public CommanderPayload CreateInFull(CommanderReference commanderReference, CommanderSpawnPoint spawnPoint, IAiAdventureDifficultySettings aiAdventureDifficultySettings, bool isRandom)
        {
            return CreateInFull(commanderReference, spawnPoint, aiAdventureDifficultySettings, true, isRandom);
        }

        /// <summary>
        /// Enables transfer and also marks the commander as a starting one, which triggers the
        /// configured starting army size multiplier.
        /// </summary>
        public CommanderPayload CreateStartingCommanderInFull(CommanderReference commanderReference, CommanderSpawnPoint spawnPoint, IAiAdventureDifficultySettings aiAdventureDifficultySettings, bool isRandom = false)
        {
            return CreateInFull(commanderReference, spawnPoint, aiAdventureDifficultySettings, true, isRandom, true);
        }

        /// <summary>
        /// All arrays start empty, so without transfer every value falls back to spawn-point or
        /// definition data below.
        /// </summary>
        private CommanderPayload CreateInFull(CommanderReference commanderReference,
            CommanderSpawnPoint spawnPoint,
            IAiAdventureDifficultySettings aiAdventureDifficultySettings,
            bool shouldTransfer, bool isRandom, bool isStartingCommander = false)
        {
            var commanderDefinition = _wielderLookup.Get(commanderReference);

            int experience = 0;
            SkillReference[] skills = Array.Empty<SkillReference>();
            ArtifactReference[] artifacts = Array.Empty<ArtifactReference>();
            TroopReference[] troops = Array.Empty<TroopReference>();
            BacteriaReference[] bacteria = Array.Empty<BacteriaReference>();
            // The vault is tried first. If it has nothing, the campaign's transferred commander
            // with the same name is used. SingleOrDefault throws if two transferred commanders
            // share that name.
            if (shouldTransfer)
            {
                if (!_wielderVault.TryLoad(commanderReference, spawnPoint.WielderVault, out var vault))
                {
                    vault = _adventureState.LevelState.StartInfo.Campaign?.TransferredCommanders
                        ?.SingleOrDefault(tc => tc.Name == commanderReference.Name);
                }

                if (vault != null)
                {
                    experience = vault.Experience;
                    // A null vault list leaves its array null. Artifacts and troops fall back
                    // below on null or empty, while skills fall back only on empty.
                    skills = vault.Skills?.ToArray();
                    artifacts = vault.Artifacts?.Select(x =>
                        new ArtifactReference
                        {
                            type = x.Type,
                            equippedInSlot = x.EquippedInSlot,
                            positionIndex = x.PositionIndex
                        }).ToArray();
                    troops = vault.Troops?.ToArray();
                    bacteria = vault.Bacterias?.ToArray();
                }
            }

            // An empty skill array, which includes the no-transfer case, is replaced by the
            // commander definition's skills.
            if (skills is {Length: 0})
            {
                skills = commanderDefinition.Skills;
            }

            // If no team matches the spawn point's team ID, faction index 1 is used.
            var factionIndex = _adventureState.Teams.FirstOrDefault(x => x.Id == spawnPoint.TeamId)?.FactionIndex ?? 1;
            
            var commander = _adventureStateFactory.CreateCommander(
                spawnPoint.TeamId,
                factionIndex,
                commanderReference,
                _adventureState.GameMode,
                _adventureState.GenerateUniqueId,
                _adventureState.Commanders.GetNextBirthNumber(spawnPoint.TeamId),
                skills,
                spawnPoint.Data.Skills.ToArray(),
                additionalBacterias: spawnPoint.Data.Bacterias.ToArray());

            
            commander.WasCreatedFromRandomReference = isRandom;

            commander.ArtworkDirection = spawnPoint.Direction;
            // The requested position goes through the level facade, which returns the position the
            // commander actually takes for that team.
            commander.Position = _levelFacade.TryGetSpawnPoint(spawnPoint.SpawnPosition, commander.TeamId);
            commander.WantedBattleMap = spawnPoint.BattleMapName;
            commander.BattleMusic = spawnPoint.BattleMusic;
            commander.BattleSurrounding = spawnPoint.BattleSurrounding;
            commander.WielderVaultSettings = spawnPoint.WielderVault;

            // The spawn level is floored at 1, and experience is the larger of the transferred
            // value and the minimum. For example, a transferred value of 0 with spawn level 3
            // gives exactly the experience for level 3.
            var minimumExperience = CommanderLevelUtility.GetExperienceForLevel(Mathf.Max(1, spawnPoint.Data.Level));

            commander.Stats.Experience = Mathf.Max(experience, minimumExperience);
            commander.Triggers = spawnPoint.Triggers.ToArray();

            if (artifacts == null || artifacts.Length == 0)
            {
                artifacts = spawnPoint.Data.Artifacts.ToArray();
            }

            // Without transferred troops, the spawn point's army is used, or the definition's
            // units if that army is empty.
            if (troops == null || troops.Length == 0)
            {
                var actualArmySize = spawnPoint.Data.Army.Count;

                // More than 9 troops in a spawn point's army throws instead of being trimmed.
                int maxSupportedTroops = 9;
                if (actualArmySize > maxSupportedTroops)
                {
                    throw new ArgumentOutOfRangeException(
                        $"Commander spawnpoint for {spawnPoint.CommanderReference.Name} has {actualArmySize} number of starting troops, which is more than the supported {maxSupportedTroops}. The map maker needs to fix this.");
                }
                int commandSkillLevel = commander.GetLevelOfSkill(SkillTypes.Command);
                // If the army is larger than the Command level, the Command skill is raised to the
                // army size. For example, 5 troops with Command 3 replace the skill with Command
                // 5, remove the old level's bacteria and add the new level's bacteria.
                if (actualArmySize > commandSkillLevel)
                {
                    UnityEngine.Debug.LogWarning(
                        $"Army count ({actualArmySize}) does not match level in Command stat ({commandSkillLevel}) for commander {spawnPoint.CommanderReference.Name} (Id: {commander.Id}). Mitigating this by setting Command skill to match the amount of troops in army");

                    SkillReference skillReference = new()
                    {
                        Skill = SkillTypes.Command,
                        Level = Mathf.Min(actualArmySize, maxSupportedTroops)
                    };

                    int commandIndex = commander.Skills.FindIndex(x => x.Skill == SkillTypes.Command);

                    if (commandIndex < 0)
                    {
                        commander.Skills.Add(skillReference);
                    }
                    else
                    {
                        // Remove any previous command-related bacteria before overwriting command skill
                        foreach (var bacteriaDefinition in _skillLookup.GetBacteriasForSkill(commander.Skills[commandIndex]))
                        {
                            // Scans from the end and removes only one bacteria per old definition,
                            // matched on type and duration type, so copies with the same type and
                            // duration type from other sources keep any extra entries.
                            for (int bacteriaIndex = commander.Bacterias.Count - 1; bacteriaIndex >= 0; --bacteriaIndex)
                            {
                                var bacteriaReference = commander.Bacterias[bacteriaIndex];
                                if (bacteriaReference.BacteriaType == bacteriaDefinition.Type
                                    && bacteriaReference.Duration.Type == bacteriaDefinition.Duration.Type)
                                {
                                    UnityEngine.Debug.LogWarning(
                                        $"Removing bacteria {bacteriaReference.BacteriaType} in order to replace command skill to fit army.");
                                
                                    commander.Bacterias.RemoveAt(bacteriaIndex);
                                    break;
                                }
                            }
                        }
                        
                        commander.Skills[commandIndex] = skillReference;
                    }

                    // The bacteria for the new Command level are created with fresh IDs and scale
                    // with the commander's current level and spell damage power.
                    var skillBacterias = _skillLookup.GetBacteriasForSkill(skillReference);

                    for (int i = 0; i < skillBacterias.Count; i++)
                    {
                        var bacteriaDefinition = skillBacterias[i];

                        UnityEngine.Debug.LogWarning(
                                $"Adding bacteria {bacteriaDefinition.Type} to make up for troop count.");

                        commander.Bacterias.Add(new BacteriaReference(
                                _adventureState.GenerateUniqueId(),
                                bacteriaDefinition.Type,
                                new BacteriaDuration(bacteriaDefinition.Duration.Type,
                                        bacteriaDefinition.Duration.Duration),
                                new BacteriaCasterInformation
                                        {
                                                ScalingLevel = commander.Level, 
                                                SpellDamagePowerPercent = commander.Stats.SpellDamagePowerPercent.GetValue(),
                                        },
                                -1
                               , SpellTargetType.Empty));
                    }
                }
                
                troops = actualArmySize > 0
                    ? spawnPoint.Data.Army.ToArray()
                    : commanderDefinition.Units.ToArray();
            }
            
            if (isStartingCommander)
            {
                // Read from config with a default of 1, and applied only when it differs from 1 by
                // more than 0.01. For example, size 10 at 1.5 becomes 15, and size 1 at 0.3 rounds
                // to 0 and is raised to 1. Troops of size 0 are left unchanged.
                float startingTroopSizeMultiplier = _config.GetValue("wielders.startingWielderArmySizeMultiplier", 1f);
                if (Math.Abs(startingTroopSizeMultiplier - 1f) > 0.01f)
                {
                    troops = troops.Select(x =>
                        x.Size == 0 ? x : new TroopReference(x, Mathf.Max(1, Mathf.RoundToInt(x.Size * startingTroopSizeMultiplier))))
                        .ToArray();
                }
            }

            // The modifier is added to the original movement value, and the result is kept at
            // least 1. For example, an original of 10 with a modifier of -12 gives -2, which is
            // then raised to 1.
            var movementModifier = aiAdventureDifficultySettings.GetMovementModifier(commander.TeamId);
            if (movementModifier != 0)
            {
                float movement = commander.Stats.Movement.OriginalValue + movementModifier;
                movement = Math.Max(1, movement);
                commander.Stats.Movement.Overwrite(movement);
            }

            // Works like the movement modifier: the modifier is added to the original view radius
            // and the result is kept at least 1.
            var viewRadiusModifier = aiAdventureDifficultySettings.GetViewRadiusModifier(commander.TeamId);
            if (viewRadiusModifier != 0)
            {
                float viewRadius = commander.Stats.ViewRadius.OriginalValue + viewRadiusModifier;
                viewRadius = Math.Max(1, viewRadius);
                commander.Stats.ViewRadius.Overwrite(viewRadius);
            }
            
            // Transferred bacteria are added after any skill bacteria and get fresh IDs through
            // CreateBacterias.
            commander.Bacterias.AddRange(CreateBacterias(bacteria));

            // Runs after the difficulty modifiers, so the cheat stats replace them. The array is
            // passed by ref because the method writes edited troop references back into it.
            TryApplyCheats(commander, ref troops);

            // Artifact and troop states are created only now, so the cheat's troop sizes are
            // already included.
            var initData = new CommanderPayload
            {
                commander = commander,
                artifacts = CreateArtifacts(artifacts, commander),
                troops = CreateTroops(troops, commander),
                aiBehaviors = spawnPoint.AiBehaviors.ToArray()
            };

            return initData;
        }

        /// <summary>
        /// Returns an empty array for null input. Unequipped artifacts get distinct position
        /// indices by bumping upward, so two unequipped artifacts both at 0 end up at 0 and 1.
        /// Equipped artifacts neither take nor reserve a position.
        /// </summary>
        private IArtifactState[] CreateArtifacts(ArtifactReference[] references, ICommanderState commander)
        {
            if (references == null)
            {
                return Array.Empty<IArtifactState>();
            }

            var result = new IArtifactState[references.Length];

            HashSet<int> usedPositions = new();

            for (int index = 0; index < references.Length; index++)
            {
                var reference = references[index];
                var artifact = _adventureStateFactory.CreateArtifact(reference, _adventureState.GenerateUniqueId);
                artifact.OwnerId = commander.Id;
                result[index] = artifact;
                if (!artifact.IsEquipped)
                {
                    while (!usedPositions.Add(artifact.PositionIndex))
                    {
                        artifact.PositionIndex++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an empty array for null input. Each troop belongs to the commander's team, has
        /// the commander as parent, has a size of at least 1, and takes its array position as its
        /// formation index.
        /// </summary>
        private ITroopState[] CreateTroops(TroopReference[] references, ICommanderState commander)
        {
            if (references == null)
            {
                return Array.Empty<ITroopState>();
            }

            var result = new ITroopState[references.Length];

            for (int index = 0; index < references.Length; index++)
            {
                var reference = references[index];
                var state = _adventureStateFactory.CreateTroop(
                    0, 
                    0,
                    reference.FactionIndex, 
                    reference.UnitIndex,
                    Mathf.Max(reference.Size, 1), 
                    reference.UpgradeType, 
                    _adventureState.GenerateUniqueId,
                    true);
                state.TeamId = commander.TeamId;
                state.SetParent(commander.Id, TroopParentType.Commander);
                state.FormationIndex = index;
                result[index] = state;
            }

            return result;
        }

        /// <summary>
        /// Returns an empty array for null input. Each reference is copied under a new unique ID,
        /// so transferred bacteria do not reuse the old IDs.
        /// </summary>
        private BacteriaReference[] CreateBacterias(BacteriaReference[] references)
        {
            if (references == null)
            {
                return Array.Empty<BacteriaReference>();
            }

            var result = new BacteriaReference[references.Length];

            for (int index = 0; index < references.Length; index++)
            {
                var reference = references[index].Copy(_adventureState.GenerateUniqueId());
                result[index] = reference;
            }

            return result;
        }

        /// <summary>
        /// Does nothing unless the AllWieldersToDoomstacks cheat is on. Otherwise it overwrites the
        /// stats with fixed values, sets the experience for level 25, and sets every troop to its
        /// unit's maximum troop size.
        /// </summary>
        private void TryApplyCheats(ICommanderState state, ref TroopReference[] troopReferences)
        {
            if (!_clientSettings.Cheats.AllWieldersToDoomstacks)
            {
                return;
            }

            state.Stats.Command.Overwrite(9);
            state.Stats.Defense.Overwrite(50);
            state.Stats.Offense.Overwrite(55);
            state.Stats.Movement.Overwrite(20);
            state.Stats.SpellDamagePowerPercent.Overwrite(100);
            state.Stats.PillageBonusPercent.Overwrite(300);
            state.Stats.ViewRadius.Overwrite(25);
            state.Stats.Essences.Arcana.Overwrite(10);
            state.Stats.Essences.Chaos.Overwrite(10);
            state.Stats.Essences.Creation.Overwrite(10);
            state.Stats.Essences.Destruction.Overwrite(10);
            state.Stats.Essences.Order.Overwrite(10);
            
            state.Stats.Experience =
                CommanderLevelUtility.GetExperienceForLevel(25);

            for (var index = 0; index < troopReferences.Length; index++)
            {
                var troopReference = troopReferences[index];
                var unitDefinition = FactionLookup.GetUnit(troopReference.FactionIndex, troopReference.UnitIndex, troopReference.UpgradeType);
                // The edited copy has to be stored back into the array, otherwise the new size is
                // lost.
                troopReference.Size = unitDefinition.Stats.MaxTroopSize.GetValue();
                troopReferences[index] = troopReference;
            }
        }
    }
}
