/*
 * Records a research purchase, identified by its research type.
 */
namespace Analytics
{
    using SongsOfConquest;

    public interface IResearchAnalyticsEvents
    {
        void RegisterPurchase(ResearchTypes type);
    }
}
