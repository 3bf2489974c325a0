/*
 * Outside campaigns, completes when a town owned by a local human team is fully developed. After a
 * map-entity level-up, a creation or a walls upgrade, it finds the affected entity, checks that a
 * local human team owns it, and maps a building to its parent town. IsTownMaxedOut then requires
 * all of the following: the town is at max level, it has no free build sites, any walls are at max
 * level, and every enabled child building is at max level.
 */
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Trackers.Adventure
{
	public class TownCompletionAchievementTracker : AbstractAchievementTracker
	{
		IClientAdventureFacade _adventureFacade;

		public TownCompletionAchievementTracker(IClientAdventureFacade adventureFacade,
		                     IAchievementManager achievementManager, AchievementName achievementName) :
			base(achievementManager, achievementName)
		{
			_adventureFacade = adventureFacade;
		}
		public override bool TrackOnOtherPlayersTurns => false;

		public override void Reset()
		{
			//Nothing to do..
		}

		public override void CommandExecuted(ICommandResponse response)
		{
			// Campaign games never count, whatever the response is.
			if (_adventureFacade.Level.StartInfo.Mode == AdventureGameMode.Campaign)
			{
				return;
			}

			int entityId;
			
			// Any other response type returns here, before the ownership lookup.
			switch (response)
			{
				case LevelUpMapEntityCommand.Response levelUp:
					entityId = levelUp.MapEntityId;
					break;

				case CreateAdventureMapEntityCommand.Response created:
					entityId = created.State.Id;
					break;

				case LevelUpMapEntityWallsCommand.Response wallsLevelUp:
					entityId = wallsLevelUp.MapEntityId;
					break;

				default:
					return;
			}
			
			// Ownership is checked on the changed entity itself, before a building is mapped to
			// its town.
			int teamId = _adventureFacade.MapEntities.GetOwningTeamId(entityId);
			if (!_adventureFacade.Teams.GetIsLocalAndHuman(teamId))
			{
				return;
			}
			
			var target = _adventureFacade.MapEntities.Get(entityId);
			switch (target.Category)
			{
				case MapEntityCategory.Town:
					break;

				case MapEntityCategory.Building:
					// If the parent is not a town, IsTownMaxedOut returns false for it.
					target = _adventureFacade.MapEntities.GetParentEntity(entityId);
					break;

				default:
					return;
			}
			
			if (IsTownMaxedOut(target))
			{
				Complete();	
			}
		}

		private bool IsTownMaxedOut(IMapEntity mapEntity)
		{
			if (mapEntity.Category != MapEntityCategory.Town)
			{
				return false;
			}

			if (!IsEntityAtMaxLevel(mapEntity))
			{
				return false;
			}
			
			if (HasAvailableBuildSites(mapEntity))
			{
				return false;
			}

			// A town without a walls component passes this check.
			if (mapEntity.TryGetComponent<IWallsComponent>(out var wallsComponent) &&
			    wallsComponent.Level < wallsComponent.MaxLevel)
			{
				return false;
			}

			if (!AllChildBuildingsMaxUpgraded(mapEntity))
			{
				return false;
			}

			return true;
		}

		private bool AllChildBuildingsMaxUpgraded(IMapEntity mapEntity)
		{
			// Disabled children are ignored, and among the enabled ones only buildings are
			// checked.
			var children = _adventureFacade.MapEntities.GetChildEntities(mapEntity.Id).Where(c => c.IsEnabled);
			
			foreach (var child in children)
			{
				if (child.Category == MapEntityCategory.Building)
				{
					if (!IsEntityAtMaxLevel(child))
					{
						return false;
					}
				}
			}

			return true;
		}

		private bool HasAvailableBuildSites(IMapEntity mapEntity)
		{
			return mapEntity.TryGetComponent<IHasBuildSitesComponent>(out var buildSitesComp) &&
			       buildSitesComp.HasFreeBuildSites();
		}

		private bool IsEntityAtMaxLevel(IMapEntity mapEntity)
		{
			// An entity without a level component counts as maxed, so such buildings never block
			// completion.
			if (!mapEntity.TryGetComponent<ILevelComponent>(out var levelComponent))
			{
				return true;
			}

			return levelComponent.Level >= levelComponent.MaxLevel;
		}
	}
}
