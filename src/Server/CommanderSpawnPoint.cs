/*
 * Holds the serializable description of a commander to place on the map. It covers identity, spawn
 * type and tile, the commander reference, and nested CommanderData with level, skills, artifacts,
 * army and bacterias. It also carries AI behaviours, team, triggers, battle presentation settings,
 * the wielder vault and facing direction. The constructors only assign fields, so every list is
 * stored as the same object the caller passed in.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Skills;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Server
{
	/// <summary>
	/// Fields are public so serializers that work on public fields, such as Unity's, include them.
	/// </summary>
	[Serializable]
	public class CommanderSpawnPoint
	{
		public string Identifier;
		public CommanderSpawnPointType Type;
		public Vector2Int SpawnPosition;

		public CommanderReference CommanderReference;
		public CommanderData Data;
		public List<AiBehaviorReference> AiBehaviors;
		public int TeamId;
		/// <summary>
		/// Uses the same CommanderTriggerData type that AdventureCommanderTriggerSystem filters for
		/// enabled AreaDistance triggers.
		/// </summary>
		public List<CommanderTriggerData> Triggers;

		public string BattleMapName;
		public BattleMusic BattleMusic;
		public BattleSurroundingReference BattleSurrounding;

		public WielderVaultSettings WielderVault;
		public ArtworkDirection Direction;

		/// <summary>
		/// Lists are not copied, so later changes to the caller's lists show through this object.
		/// </summary>
		public CommanderSpawnPoint(string identifier, CommanderSpawnPointType type, Vector2Int spawnPosition,
			CommanderReference commanderReference, CommanderData data, List<AiBehaviorReference> aiBehaviors, int teamId,
			List<CommanderTriggerData> triggers, string battleMapName, BattleMusic battleMusic,
			BattleSurroundingReference battleSurrounding, WielderVaultSettings wielderVault, ArtworkDirection direction)
		{
			Identifier = identifier;
			Type = type;
			SpawnPosition = spawnPosition;
			CommanderReference = commanderReference;
			Data = data;
			AiBehaviors = aiBehaviors;
			TeamId = teamId;
			Triggers = triggers;
			BattleMapName = battleMapName;
			BattleMusic = battleMusic;
			BattleSurrounding = battleSurrounding;
			WielderVault = wielderVault;
			Direction = direction;
		}

		/// <summary>
		/// Groups the commander's progression and army, and is serialized as part of the enclosing
		/// spawn point.
		/// </summary>
		[Serializable]
		public class CommanderData
		{
			public int Level;
			public List<SkillReference> Skills;
			public List<ArtifactReference> Artifacts;
			public List<TroopReference> Army;
			public List<SpawnPointBacteriaDef> Bacterias;

			public CommanderData(int level, List<SkillReference> skills, List<ArtifactReference> artifacts,
				List<TroopReference> army, List<SpawnPointBacteriaDef> bacterias)
			{
				Level = level;
				Skills = skills;
				Artifacts = artifacts;
				Army = army;
				Bacterias = bacterias;
			}
		}
	}
}
