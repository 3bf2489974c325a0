/*
 * Completes an achievement once a commander of a local human player has an artifact in each of
 * nine inventory slots. It reacts only to artifact rearrangement responses and is not run on other
 * players' turns. For each changed artifact it looks up the owner, checks that the owner's team is
 * local and human, and then tests all nine slots, completing on the first owner that passes.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.SocialPlatforms;
using Fennelia.Networking;

namespace SongsOfConquest.Common.Trackers.Adventure
{
    public class ArtifactsEquippedAchievementTracker : AbstractAchievementTracker
    {
        private IClientAdventureFacade _adventureFacade;

        public ArtifactsEquippedAchievementTracker(IClientAdventureFacade adventureFacade, IAchievementManager achievementManager, AchievementName achievementName)
            : base(achievementManager, achievementName)
        {
            _adventureFacade = adventureFacade;
        }

        public override bool TrackOnOtherPlayersTurns => false;

        public override void Reset()
        {
        }

        public override void CommandExecuted(ICommandResponse response)
        {
            Reset();
            if (response is not RearrangeArtifactCommand.Response resp)
            {
                return;
            }

            foreach (ArtifactInventoryResult.Entry entry in resp.Changes)
            {
                // The artifact's OwnerId is used directly as a commander id in the lookup on the
                // next line.
                int ownerId = _adventureFacade.Artifacts.Get(entry.artifactId).OwnerId;
                var commanderState = _adventureFacade.Commanders.Get(ownerId);
                if (_adventureFacade.Teams.GetIsLocalAndHuman(commanderState.TeamId))
                {
                    if (HasRequiredArtifactsEquipped(ownerId))
                    {
                        Complete();
                        // Returns after the first completion, so the remaining entries of the same
                        // response are not checked.
                        return;
                    }
                }
            }
        }

        private bool HasRequiredArtifactsEquipped(int ownerId)
        {
            // Stops at the first empty slot; a commander with eight of the nine slots filled does
            // not count.
            return IsEquipped(ownerId, InventorySlot.Head) &&
                   IsEquipped(ownerId, InventorySlot.Chest) &&
                   IsEquipped(ownerId, InventorySlot.Hands) &&
                   IsEquipped(ownerId, InventorySlot.Feet) &&
                   IsEquipped(ownerId, InventorySlot.MainHand) &&
                   IsEquipped(ownerId, InventorySlot.OffHand) &&
                   IsEquipped(ownerId, InventorySlot.Trinket1) &&
                   IsEquipped(ownerId, InventorySlot.Trinket2) &&
                   IsEquipped(ownerId, InventorySlot.Trinket3);
        }

        private bool IsEquipped(int ownerId, InventorySlot slot)
        {
            // A slot counts as equipped when the owner has at least one artifact in it.
            return _adventureFacade.Artifacts.GetForOwner(ownerId, slot).Length > 0;
        }
    }
}
