/*
 * Records a resource change for one team: the resource type, the amount, and the origin of the
 * change.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public class ResourceUpdatedPayload
    {
        public int TeamId;
        public ResourceType ResourceType;
        public int Amount;
        public ResourceOrigin ResourceOrigin;

        /// <summary>
        /// The constructor takes the resource type before the team id, which differs from the field
        /// order, so positional callers must follow this signature.
        /// </summary>
        public ResourceUpdatedPayload(ResourceType resourceType, int teamId, int amount, ResourceOrigin resourceOrigin)
        {
            this.ResourceType = resourceType;
            this.TeamId = teamId;
            this.Amount = amount;
            this.ResourceOrigin = resourceOrigin;
        }
    }
}
