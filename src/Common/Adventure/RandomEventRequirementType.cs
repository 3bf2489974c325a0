namespace SongsOfConquest.Common.Adventure
{
	public enum RandomEventRequirementType
	{
		GreaterThanOrEqualRound = 0,
		LessThanRound           = 1,
		GreaterThanOrEqualBattlesWon = 2,
		GreaterThanOrEqualBattlesLost = 3,
		GreaterThanOrEqualToResourceIncome = 4,		// To earn that amount of the resource
		LessThanOrEqualToResourceIncome    = 5,		// To earn less than that amount of the resource
		/// <summary>
		/// Resource owned takes 27 although it is listed among the income rules; numbers are
		/// stored, so never renumber by position.
		/// </summary>
		GreaterThanOrEqualToResourceOwned  = 27,	// To have that amount of the resource
		PriorEventDidHappen     = 6,
		GreaterThanOrEqualEntitiesOwned = 7,
		LessThanEntitiesOwned = 8,
		RecipientOwnsArtifact = 9,
		RecipientEquippedArtifact = 10,
		RecipientOwnsGreaterThanOrEqualTroop = 11,
		RecipientOwnsLessThanTroop = 12,
		TroopIncomeGreaterThanOrEqual = 13,
		TroopIncomeLessThan = 14,
		PriorEventDidNotHappen = 15,
		GreaterThanOrEqualBattlesFought = 16,
		GreaterThanOrEqualTownsOwned = 17,
		LessThanOrEqualTownsOwned = 18,
		GreaterThanOrEqualSettlementsOwned = 19,
		LessThanOrEqualSettlementsOwned = 20,
		GreaterThanOrEqualLargeSettlementsOwned = 21,
		LessThanOrEqualLargeSettlementsOwned = 22,
		GreaterThanOrEqualSmallSettlementsOwned = 23,
		LessThanOrEqualSmallSettlementsOwned = 24,
		GreaterThanOrEqualResourceGeneratorsOwned = 25,
		LessThanOrEqualResourceGeneratorsOwned = 26,
		/// <summary>
		/// Values 28 and 29 are unused; game variable rules start at 30.
		/// </summary>
		GreaterThanOrEqualGameVariable = 30,   // To have a game score greater than that number
		LessThanGameVariable = 31,             // To have a game score less than that number
	}
}
