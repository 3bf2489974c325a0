/*
 * Describes one unit type as read-only data: localization keys, asset paths, tier, cost, movement,
 * initiative and combat numbers, with MinMax ranges and damage. It also lists bacteria references
 * and the faction and unit indices, and supplies tooltip content through ITooltipProvider.
 */
namespace SongsOfConquest.Common.Gamestate.Unit
{
	using SongsOfConquest.Common.Bacterias;
	using SongsOfConquest.Common.Economy;
	using SongsOfConquest.Client.Menu.Tooltip;
	using Fennelia.Utilities;

	public interface IUnitDefinition : ITooltipProvider
	{
		ContentProfileType ContentProfile { get; }
		UnitUsage Usage { get; }
		string BaseKey { get; }
		string NameKey { get; }
		string NameKeyNoPath { get; }
		string DescriptionKey { get; }
		string VisualsPath { get; }
		string AudioPath { get; }
		int Tier { get; }
		Cost Cost { get; }
		int Movement { get; }
		int Initiative { get; }
		int Defense { get; }
		int Health { get; }
		int MeleeOffense { get; }
		MinMax MeleeRange { get; }
		int RangedOffense { get; }
		MinMax RangedRange { get; }
		MinMax Damage { get; }
		BacteriaReference[] Bacterias { get; }

		int FactionIndex { get; }
		int UnitIndex { get; }
		/// <summary>
		/// Stats is exposed alongside the individual combat properties above, as a separate
		/// ITroopStats value.
		/// </summary>
		ITroopStats Stats { get; }
		TroopAbilityType TroopAbility { get; }
		bool CanTurnIntoZombie { get; }
		bool IsExcludedFromRandomTroopPool { get; }
	}
}
