namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// A recruitment pool with an extra check on whether a troop can be supplied for purchase.
    /// </summary>
    public interface IBuildingRecruitmentPoolComponent : IRecruitmentPoolComponent
    {
        /// <summary>
        /// Determined by many factors (as examples, town wall level, whether or not a rallypoint has already pulled troops from the specified town that turn, etc.)
        /// </summary>
        bool CanSupplyTroopForPurchase(int factionIndex, int unitIndex, TroopUpgradeType upgradeType);
    }
}
