namespace SongsOfConquest.Common.Gamestate.Facade
{
	using System.Collections.Generic;
	using SongsOfConquest.Common.Economy;
	using SongsOfConquest.Common.Entities.Adventure;
	using SongsOfConquest.Common.Gamestate.Unit;
	using SongsOfConquest.Common;

	/// <summary>
	/// Contract for the troop store: lookup by id, team, commander or map entity, plus purchase and
	/// upgrade pricing.
	/// </summary>
	public interface ICommonTroopFacade
	{
		IReadOnlyList<ITroopState> All { get; }
		void Add(ITroopState state);
		void Remove(int id);
		int Count { get; }
		void Clear();
		ITroopState Get(int id);
		ITroopState[] GetForTeam(int teamId);
		IEnumerable<ITroopState> GetForCommander(int commanderId);
		IEnumerable<ITroopState> GetForMapEntity(int mapEntityId);
		IUnitDefinition GetUnitDefinition(TroopReference troopReference);

		/// <summary>
		/// Takes two troops and compares their cost in currency in order to sort them.
		/// </summary>
		/// <returns>The value returned is [1] or greater if the first parameter is more
		/// valuable, [-1] or lesser if the second parameter is more valuable, and [0] if
		/// they are of equivalent value.</returns>
		/// <param name="troop1">The first troop to evaluate.</param>
		/// <param name="troop2">The second troop to evaluate.</param>
		int CompareByCost(ITroopState troop1, ITroopState troop2);

		/// <summary>
		/// Cost for a whole batch of references; the recruitment pool and recruiting team are
		/// passed so pricing can depend on both.
		/// </summary>
		Cost GetTotalPurchaseCost(TroopReference[] troopReferences, IRecruitmentPoolComponent recruitmentPool, ITeamState recruitingTeam);
		Cost GetTotalPurchaseCost(TroopReference troopReference, IRecruitmentPoolComponent recruitmentPool, ITeamState recruitingTeam);
		/// <summary>
		/// Overload taking an explicit size, so the cost can be priced for a troop count other than
		/// the reference's own.
		/// </summary>
		Cost GetTotalPurchaseCost(TroopReference troopReference, IRecruitmentPoolComponent recruitmentPool, ITeamState recruitingTeam, int size);

		Cost GetTotalUpgradeCost(TroopUpgradeType upgradeType, ITroopState troop, IRecruitmentPoolComponent recruitmentPool, ITeamState recruitingTeam);
		/// <summary>
		/// Upgrade cost for a given size; the overload without size leaves the count to the
		/// implementation.
		/// </summary>
		Cost GetTotalUpgradeCost(TroopUpgradeType upgradeType, ITroopState troop, IRecruitmentPoolComponent recruitmentPool, ITeamState recruitingTeam, int size);
	}
}
