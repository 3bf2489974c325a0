/*
 * Completes when a local human team takes back a town that originally belonged to that team.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.SocialPlatforms;
using Zenject;

namespace SongsOfConquest.Common.Trackers.Adventure
{
	public class ReclaimTownAchievementTracker : AbstractAchievementTracker
	{
		IClientAdventureFacade _adventureFacade;

		public ReclaimTownAchievementTracker(IClientAdventureFacade adventureFacade,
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
			ClaimMapEntityCommand.Response claim = response as ClaimMapEntityCommand.Response;
			// Requires a reclaim action on an entity that was not already claimed before the
			// command, by a new owner that is local and human.
			if (claim != null &&
			    claim.Action == ClaimMapEntityAction.Reclaim &&
			    claim.PreviousState != MapEntityClaimState.Claimed &&
			    _adventureFacade.Teams.GetIsLocalAndHuman(claim.NewTeamId))
			{
				var town = _adventureFacade.MapEntities.Get(claim.MapEntityId);
				// The entity must be a town with a claimable component whose original owner is the
				// new team, so taking back another team's original town does not count.
				if (town.Category == MapEntityCategory.Town && 
				    town.TryGetComponent<IClaimableComponent>(out var claimable) && 
				    claimable.OriginalOwnerTeamId == claim.NewTeamId)
				{
					Complete();
				}
			}
		}
	}
}
