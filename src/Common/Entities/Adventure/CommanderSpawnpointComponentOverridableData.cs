/*
 * Editable per-spawnpoint settings: commander, level, skills, artifacts, army, bacterias, battle
 * setup, music, AI behaviours and triggers. After loading, OnPopulated moves the three obsolete
 * single-trigger fields into the Triggers list. It also reports each field it changed as a change
 * set, so the level data can be updated to match.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Server;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class CommanderSpawnpointComponentOverridableData : AbstractMapEntityComponentOverridableData
    {
        /// <summary>
        /// One shared instance. It is written into every obsolete trigger field that has been
        /// moved, and it is the value put in those fields' change entries.
        /// </summary>
        private static CommanderTriggerData _noTrigger = new CommanderTriggerData();

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/Type", false, ContentProfileType.Basic)]
        public CommanderSpawnPointType Type;

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/Commander", false, ContentProfileType.Basic)]
        [FactionReference(ShowNeutral = true, ShowRandom = false)]
        public CommanderReference Commander;

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/Direction", false, ContentProfileType.Basic)]
        public ArtworkDirection Direction;

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/Surrounding", true, ContentProfileType.Basic)]
        public BattleSurroundingReference BattleSurrounding;

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/WielderVault", false, ContentProfileType.Basic)]
        public WielderVaultSettings WielderVault;

        /// <summary>
        /// Hidden from the editor. It is a runtime counter read and written through the common
        /// spawnpoint component.
        /// </summary>
        [LevelEditorHide]
        public int CurrentSpawnCount;

        [LevelEditor("LevelEditor/Identifier", false, ContentProfileType.Basic)]
        public string Identifier = "unnamed";

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/PositionOffset", false, ContentProfileType.Basic)]
        public Vector2Int PositionOffset = Vector2Int.zero;

        /// <summary>
        /// Values below 1 are raised to 1 when read through the component's MaxSpawnCount, so 0 or
        /// -3 both act as 1.
        /// </summary>
        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/MaxSpawnCount", false, ContentProfileType.Basic)]
        public int MaxSpawnCount = 1;

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/CommanderLevel", false, ContentProfileType.Basic)]
        public int CommanderLevel = 1;

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/CommanderSkills", false, ContentProfileType.Basic)]
        public List<SkillReference> CommanderSkills = new List<SkillReference>();

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/CommanderArtifacts", false, ContentProfileType.Basic)]
        public List<ArtifactReference> CommanderArtifacts = new List<ArtifactReference>();

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/StartingArmy", false, ContentProfileType.Basic)]
        public List<TroopReference> StartingArmy = new List<TroopReference>();

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/BattleMapName", false, ContentProfileType.Advanced)]
        public string BattleMapName = string.Empty;

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/BattleMusic", false, ContentProfileType.Basic)]
        public BattleMusic BattleMusic = new BattleMusic();

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/AiBehavior", false, ContentProfileType.Basic)]
        public List<AiBehaviorReference> AiBehaviors = new List<AiBehaviorReference>();

        /// <summary>
        /// Each entry is passed into the commander data built by GetData, together with level,
        /// skills, artifacts and army.
        /// </summary>
        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/StartingBacterias", false, ContentProfileType.Basic)]
        public List<SpawnPointBacteriaDef> StartingBacterias = new List<SpawnPointBacteriaDef>();

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/Triggers", false, ContentProfileType.Basic)]
        [ProfanityFiltered]
        public List<CommanderTriggerData> Triggers = new List<CommanderTriggerData>();

        /// <summary>
        /// These three obsolete fields are kept only so old levels still load. OnPopulated moves
        /// them into Triggers, and the component's Triggers getter falls back to them when the list
        /// is null.
        /// </summary>
        [LevelEditorHide]
        [Obsolete]
        public CommanderTriggerData AreaTrigger = new CommanderTriggerData() { Type = CommanderTriggerType.Area };

        [LevelEditorHide]
        [Obsolete]
        public CommanderTriggerData PreBattleTrigger = new CommanderTriggerData() { Type = CommanderTriggerType.PreBattle };

        [LevelEditorHide]
        [Obsolete]
        public CommanderTriggerData PostBattleTrigger = new CommanderTriggerData() { Type = CommanderTriggerType.PostBattle };

        /// <summary>
        /// Must run after the data is filled in. It ensures Triggers exists, migrates the obsolete
        /// triggers, and returns the field changes through changeSet.
        /// </summary>
        public override void OnPopulated(out MapEntityFormatComponentFieldChangeSet[] changeSet)
        {
            // A null list is replaced first, because MoveOldTrigger adds to it.
            if (Triggers == null)
            {
                Triggers = new List<CommanderTriggerData>();
            }

            var listOfChanges = new List<MapEntityFormatComponentFieldChangeSet>();

            // Skips a null or Disabled trigger. Otherwise it appends the trigger, logs a re-save
            // hint, records that the field now holds _noTrigger, and runs onSuccess to clear the
            // field.
            void MoveOldTrigger(string fieldName, CommanderTriggerData trigger, Action onSuccess)
            {
                if (trigger == null || trigger.State == CommanderTriggerState.Disabled)
                {
                    return;
                }

                Triggers.Add(trigger);
                Debug.Log($"Old trigger copied to new list ({fieldName}) - consider re-saving this level to get rid of this message!");
                // The change entry for the old field uses false, while the Triggers entry below
                // uses true.
                listOfChanges.Add(new MapEntityFormatComponentFieldChangeSet(fieldName, _noTrigger, false));
                onSuccess?.Invoke();
            }

            // Example: only AreaTrigger enabled and Triggers empty. Triggers gains that one
            // trigger, AreaTrigger becomes _noTrigger, and changeSet gets two entries:
            // AreaTrigger, then Triggers.
            MoveOldTrigger("AreaTrigger", AreaTrigger, () => AreaTrigger = _noTrigger);
            MoveOldTrigger("PreBattleTrigger", PreBattleTrigger, () => PreBattleTrigger = _noTrigger);
            MoveOldTrigger("PostBattleTrigger", PostBattleTrigger, () => PostBattleTrigger = _noTrigger);

            // The Triggers entry is added whenever the list is non-empty, even if nothing was
            // migrated on this call.
            if (Triggers.Count > 0)
            {
                listOfChanges.Add(new MapEntityFormatComponentFieldChangeSet("Triggers", Triggers, true));
            }

            changeSet = listOfChanges.ToArray();
        }
    }
}
