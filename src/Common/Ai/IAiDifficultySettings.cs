/*
 * Maps each AiDifficulty to its handicaps and bonuses. These cover multipliers for income, troop
 * production, troop cost and experience, and offsets for movement and view radius. They also cover
 * starting resources, commander level limits, and limits on walls, towers, commander purchases and
 * research tiers. AiDifficultySettingFeature names each setting, so it can be checked as a whole
 * through IsFeatureTurnedOn and logged through GetLogString.
 */
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Common.Ai
{
	/// <summary>
	/// The values run from 0 to 13 with no gaps; each one names a single setting that
	/// IsFeatureTurnedOn and GetLogString take.
	/// </summary>
	public enum AiDifficultySettingFeature
	{
		incomeMultiplier			= 0,
		troopProductionMultiplier	= 1,
		troopCostMultiplier			= 2,
		wielderXPMultiplier			= 3,
		extraMarketplace			= 4,
		wielderRelativeLevelLimit	= 5,
		canBuildWalls				= 6,
		canUpgradeTowers			= 7,
		buyWielderRestriction		= 8,
		buyResearchTierRestriction	= 9,
		cappedRandomValues			= 10,
		viewRadiusModifier			= 11,
		movementModifier			= 12,
		extraStartingResources		= 13,
	}

	public interface IAiDifficultySettings
	{
		AiDifficulty GetDefaultDifficulty ();
		float GetIncomeMultiplier(AiDifficulty difficulty);
		float GetTroopProductionMultiplier (AiDifficulty difficulty);
		float GetTroopCostMultiplier (AiDifficulty difficulty);
		float GetXPMultiplier(AiDifficulty difficulty);
		int GetMovementModifier(AiDifficulty difficulty);
		int GetViewRadiusModifier(AiDifficulty difficulty);
		bool HasExtraMarketplace (AiDifficulty difficulty);
		Resource[] GetStartingResources (AiDifficulty difficulty);
		int GetCommanderRelativeLevelLimit (AiDifficulty difficulty);
		CanBuildWallsType GetBuildWallsRestriction (AiDifficulty difficulty);
		BuyWielderRestrictionType GetBuyWielderRestriction (AiDifficulty difficulty);
		bool IsFeatureTurnedOn(AiDifficultySettingFeature feature);
		bool HasCappedRandomValues(AiDifficulty difficulty);
		int GetMaxResearchTierForDifficulty(AiDifficulty difficulty);
		string GetLogString(AiDifficultySettingFeature feature);
		string GetLogString();
		bool CanUpgradeTowers(AiDifficulty difficulty);
	}
}
