using System;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Skills;

namespace SongsOfConquest.Common.Gamestate.Global
{
	using SongsOfConquest.Common.Game;

	/// <summary>
	/// A factory for creating new adventure state objects.
	/// </summary>
	public interface IAdventureStateFactory
	{
		/// <summary>
		/// Creates a new team.
		/// </summary>
		/// <param name="id">The team's ID.</param>
		/// <param name="colorIndex">The team's color.</param>
		/// <param name="factionIndex">The team's faction.</param>
		/// <param name="name">The team's name.</param>
		/// <param name="startingResources">The team's starting resources.</param>
		/// <param name="commanderPopulationCap">The team's starting commander pop cap.</param>
		/// <returns>A new team state object.</returns>
		ITeamState CreateTeam(int id, int colorIndex, int factionIndex, string name, ITeamResourcesState startingResources = null, int commanderPopulationCap = 9);

		/// <summary>
		/// Creates a new commander.
		/// </summary>
		/// <param name="teamId">The commander's team owner</param>
		/// <param name="teamFactionIndex">The commander's team's faction index</param>
		/// <param name="reference">The commander's reference (not randomized).</param>
		/// <param name="gameMode">The current game mode.</param>
		/// <param name="generateUniqueIDMethod">The unique ID generation method.</param>
		/// <param name="birthNumber">The commander birth number.</param>
		/// <param name="forceSkills">If set, assigns random skills from this list.</param>
		/// <param name="additionalSkills">Additional random skills to assign to the commander.</param>
		/// <param name="forceStats">If set, the commander's stats are copied from this.</param>
		/// <param name="additionalBacterias">Additional bacterias to default and assign to the commander.</param>
		/// <returns>A new commander state object.</returns>
		ICommanderState CreateCommander(int teamId, int teamFactionIndex, CommanderReference reference, GameMode gameMode, Func<int> generateUniqueIDMethod, int birthNumber = 0, SkillReference[] forceSkills = null, SkillReference[] additionalSkills = null, ICommanderStats forceStats = null, SpawnPointBacteriaDef[] additionalBacterias = null);

		/// <summary>
		/// Creates a new troop.
		/// </summary>
		/// <param name="teamId">The team ID that the troop should inherit.</param>
		/// <param name="parentId">The ID of the troop's parent.</param>
		/// <param name="factionIndex">The troop's faction.</param>
		/// <param name="unitIndex">The troop's unit blueprint index.</param>
		/// <param name="size">The minions per unit.</param>
		/// <param name="upgradeType">Any troop upgrades.</param>
		/// <param name="generateUniqueIDMethod">Delegate to raise a uniqueId.</param>
		/// <param name="capSizeToDefaultDefinition">If true, caps size at that of the definition.</param>
		/// <returns>A new troop state object.</returns>
		ITroopState CreateTroop(int teamId, int parentId, int factionIndex, int unitIndex, int size, TroopUpgradeType upgradeType, Func<int> generateUniqueIDMethod, bool capSizeToDefaultDefinition = false);

		/// <summary>
		/// Creates a new artifact
		/// </summary>
		/// <param name="reference">The artifact reference to duplicate.</param>
		/// <param name="generateUniqueIDMethod">The unique ID generation method.</param>
		/// <returns>A new artifact state object.</returns>
		IArtifactState CreateArtifact(ArtifactReference reference, Func<int> generateUniqueIDMethod);
	}
}
