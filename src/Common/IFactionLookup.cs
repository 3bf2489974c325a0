/*
 * Read-only catalogue queries over factions and their units, keyed either by a faction index or by
 * a TroopReference. A unit is found by faction index, unit index and TroopUpgradeType, and a
 * TroopReference is an alternative key for the same lookups. Gameplay definitions, visual
 * definitions and audio definitions are separate results, and the visual and audio ones can also
 * be reached from a definition already in hand. Costs, values, troop details and essences are
 * derived from these same references. Nothing here changes state, so calls can come in any order.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Client.Audio;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Faction;
using SongsOfConquest.Common.Gamestate.Unit;

namespace SongsOfConquest.Common
{
    public interface IFactionLookup
    {
        int FactionCount { get; }

		int GetRandomFactionIndex();
		IFactionDefinition GetFaction(int factionIndex);
		List<FactionTypes> GetPlayableFactions();
		string GetBaseFactionNameKey(int factionIndex);
		IVisualFactionDefinition GetFactionVisualDefinition(int factionIndex);
		IVisualFactionDefinition GetFactionVisualDefinition(IFactionDefinition faction);

		/// <summary>
		/// GetUnitCount returns the count for one faction, and GetRandomUnitIndex picks an index
		/// within that faction.
		/// </summary>
		int GetUnitCount(int factionIndex);
		int GetRandomUnitIndex(int factionIndex);
		IUnitDefinition GetUnit(int factionIndex, int unitIndex, TroopUpgradeType upgradeType);
		/// <summary>
		/// These overloads add an out flag named isFallback to the plain GetUnit lookups.
		/// </summary>
		IUnitDefinition GetUnit(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, out bool isFallback);
		IUnitDefinition GetUnit(TroopReference troopReference);
		IUnitDefinition GetUnit(TroopReference troopReference, out bool isFallback);
		IVisualUnitDefinition GetUnitVisualDefinition(int factionIndex, int unitIndex, TroopUpgradeType upgradeType);
		IVisualUnitDefinition GetUnitVisualDefinition(TroopReference troopReference);
		/// <summary>
		/// The visual and audio overloads that take an IUnitDefinition let a caller holding a
		/// definition skip a second lookup by index.
		/// </summary>
		IVisualUnitDefinition GetUnitVisualDefinition(IUnitDefinition unit);
		IAudioUnitDefinition GetUnitAudioDefinition(int factionIndex, int unitIndex, TroopUpgradeType upgradeType);
		IAudioUnitDefinition GetUnitAudioDefinition(TroopReference troopReference);
		IAudioUnitDefinition GetUnitAudioDefinition(IUnitDefinition unit);
		List<IUnitDefinition> GetHostileUnits(int factionIndex);
		List<IUnitDefinition> GetAllUnits(int factionIndex);
		TroopReference[] GetPurchasableUnitsAsReferences(int factionIndex);
		/// <summary>
		/// Each GetTroopDetails overload takes bacteriaAlteredMaxTroopSize. The overloads without a
		/// size argument leave the stack size to the implementation.
		/// </summary>
		TroopDetails GetTroopDetails(TroopReference troopReference, int bacteriaAlteredMaxTroopSize);
		TroopDetails GetTroopDetails(TroopReference troopReference, int size, int bacteriaAlteredMaxTroopSize);
		TroopDetails GetTroopDetails(int factionIndex, int unitIndex, int size, TroopUpgradeType upgradeType, int bacteriaAlteredMaxTroopSize);
		Dictionary<EssenceType, int> GetEssencesForTroops(TroopReference[] troops);
		TroopReference GetBallistaTroopForFaction(int factionIndex);
		/// <summary>
		/// Cost and value queries come in pairs, one overload with an explicit size and one
		/// without.
		/// </summary>
		Cost GetBaseTroopCost(TroopReference troopReference);
		Cost GetBaseTroopCost(TroopReference troopReference, int size);
		/// <summary>
		/// An upgrade cost has two forms: an "InPool" variant, and plain variants with or without a
		/// size.
		/// </summary>
		Cost GetBaseTroopUpgradeCostInPool(TroopReference troopReference, TroopUpgradeType toUpgradeType);
		Cost GetBaseTroopUpgradeCost(TroopReference troopReference, TroopUpgradeType toUpgradeType);
		Cost GetBaseTroopUpgradeCost(TroopReference troopReference, int size, TroopUpgradeType toUpgradeType);
		int GetTroopValue(TroopReference troopReference);
		int GetTroopValue(TroopReference troopReference, int size);
		/// <summary>
		/// Returns a list of the UnitProducingBuilding type that is nested in the FactionLookup
		/// class.
		/// </summary>
		List<FactionLookup.UnitProducingBuilding> GetBuildingsThatProduceUnit(TroopReference reference);

		/// <summary>
		/// When method is left out it defaults to SingleStacks; CombinedStacks is the only other
		/// ValuableTroopMethod value.
		/// </summary>
		TroopReference GetMostValuableTroop(IEnumerable<TroopReference> list, ValuableTroopMethod method = ValuableTroopMethod.SingleStacks);
    }
}
