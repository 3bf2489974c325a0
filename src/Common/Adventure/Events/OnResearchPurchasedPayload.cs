/*
 * Plain data holder pairing a ResearchState value with a map entity id.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnResearchPurchasedPayload
    {
        public ResearchState Reseach;
        public int MapEntityId;
    }
}
