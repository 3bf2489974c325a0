/*
 * Shared commander spawnpoint state. It exposes the editor data as read-only properties, packs the
 * commander's level, skills, artifacts, army and bacterias for spawning, and lets the spawn
 * counter be read and written.
 */
using UnityEngine;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server;
using SongsOfConquest.Server.Entities;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public abstract class CommonCommanderSpawnpointComponent : AbstractAdventureMapEntityComponent<CommanderSpawnpointComponentOverridableData, 
        EmptyMapEntityComponentStaticData, ICommanderSpawnpointComponent>,ICommanderSpawnpointComponent
    {
        public string Identifier => OverridableData.Identifier;
        public CommanderSpawnPointType Type => OverridableData.Type;
        public CommanderReference Commander => OverridableData.Commander;
        /// <summary>
        /// Builds a new CommanderData on each call from the current overridable data.
        /// </summary>
        public CommanderSpawnPoint.CommanderData GetData()
        {
            var commanderData = new CommanderSpawnPoint.CommanderData(
                OverridableData.CommanderLevel, 
                OverridableData.CommanderSkills,
                OverridableData.CommanderArtifacts,
                OverridableData.StartingArmy, 
                OverridableData.StartingBacterias
            );

            return commanderData;
        }

        public System.Collections.Generic.List<AiBehaviorReference> AiBehavior => OverridableData.AiBehaviors;

        /// <summary>
        /// When Triggers is null, the list is rebuilt from the obsolete trigger fields that are
        /// Enabled and stored back, so later reads return that same list.
        /// </summary>
        public System.Collections.Generic.List<CommanderTriggerData> Triggers
        {
            get
            {
                if (OverridableData.Triggers == null)
                {
                    OverridableData.Triggers = new System.Collections.Generic.List<CommanderTriggerData>();
                    // This fallback requires Enabled, while OnPopulated moves any trigger that is
                    // not Disabled.
                    if (OverridableData.AreaTrigger.State == CommanderTriggerState.Enabled)
                    {
                        OverridableData.Triggers.Add(OverridableData.AreaTrigger);
                    }
                    if (OverridableData.PreBattleTrigger.State == CommanderTriggerState.Enabled)
                    {
                        OverridableData.Triggers.Add(OverridableData.PreBattleTrigger);
                    }
                    if (OverridableData.PostBattleTrigger.State == CommanderTriggerState.Enabled)
                    {
                        OverridableData.Triggers.Add(OverridableData.PostBattleTrigger);
                    }
                    return OverridableData.Triggers;
                }

                return OverridableData.Triggers;
            }
        }

        public string BattleMapName => OverridableData.BattleMapName;
        public BattleSurroundingReference BattleSurrounding => OverridableData.BattleSurrounding;
        public WielderVaultSettings WielderVault => OverridableData.WielderVault;
        public ArtworkDirection Direction => OverridableData.Direction;
        public BattleMusic BattleMusic => OverridableData.BattleMusic;
        public Vector2Int PositionOffset => OverridableData.PositionOffset;
        /// <summary>
        /// Clamps to at least 1, so spawning is never configured for zero or fewer commanders.
        /// </summary>
        public int MaxSpawnCount => Mathf.Max(1, OverridableData.MaxSpawnCount);
        public int CurrentSpawnCount
        {
            get => OverridableData.CurrentSpawnCount;
            set => OverridableData.CurrentSpawnCount = value;
        }
    }
}
