/*
 * Gives entities a level that starts at 1. Level 1 has no upgrade definition, and each later level
 * n is described by LevelUpgrades[n - 2]. The blueprint copies the designer's upgrade list into
 * static data once per component. SetLevel stores the new level and then tells listeners the old
 * and new values.
 */
namespace SongsOfConquest.Common.Entities {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class LevelComponent : AbstractMapEntityComponentBlueprint {
		public List<MapEntityLevelDefinition> LevelUpgrades = new List<MapEntityLevelDefinition>();

		public override IMapEntityComponentOverridableData CreateOverridableData() {
			return new LevelComponentOverridableData {
				Level = 1
			};
		}

		public override IMapEntityComponentStaticData CreateStaticData() {
			// ToArray takes a snapshot, so later edits to the blueprint's list do not reach
			// components that are already set up.
			return new LevelComponentStaticData {
				LevelUpgrades = LevelUpgrades.ToArray()
			};
		}

		public override Type ServerComponentType => typeof(ServerLevelComponent);
		public override Type ClientComponentType => typeof(ClientLevelComponent);

		public override int Priority => 0;
	}


	[Serializable]
	public class LevelComponentOverridableData : IMapEntityComponentOverridableData {
		[LevelEditor(path: "LevelEditor/LevelComponentOverridableData/Level")]
		public int Level = 1;
	}

	public class LevelComponentStaticData : IMapEntityComponentStaticData {
		public MapEntityLevelDefinition[] LevelUpgrades;
	}

	public abstract class CommonLevelComponent
	: AbstractMapEntityComponent<LevelComponentOverridableData, LevelComponentStaticData, ILevelComponent>,
	ILevelComponent
	{
		public System.Action<int, int> OnLevelSet { get; set; }

		public MapEntityLevelDefinition[] LevelUpgrades => StaticData.LevelUpgrades;

		public int Level => OverridableData.Level;

		/// <summary>
		/// Level 1 plus one level per upgrade: three upgrades give a maximum of 4.
		/// </summary>
		public int MaxLevel => StaticData.LevelUpgrades.Length + 1;

		public MapEntityLevelDefinition GetDefinition(int level) {
			// Level 1 returns a fresh default definition; level 3 reads index 1. Levels below 1 or
			// above MaxLevel fall outside the array and throw.
			return level == 1 ? new MapEntityLevelDefinition() : StaticData.LevelUpgrades[level - 2];
		}

		public void SetLevel(int newLevel) {
			var originalLevel = OverridableData.Level;
			// The level is stored through a byte cast, so it must stay within 0 to 255. The
			// callback receives newLevel as passed in.
			OverridableData.Level = (byte)newLevel;

			OnLevelSet.SafeInvoke(originalLevel, newLevel);
		}
	}

	public class ClientLevelComponent : CommonLevelComponent, IClientMapEntityComponent {}

	public class ServerLevelComponent : CommonLevelComponent, IServerMapEntityComponent {
		public void HandleInteractResult(int interactorId, IMapEntityResult result) { }
		public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder) { }
	}
}
