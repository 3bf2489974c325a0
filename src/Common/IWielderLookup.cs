/*
 * Looks up commander definitions and manages modded ones. IWielderLookup answers queries by
 * reference, by unique name or by faction, builds details, and exposes a change callback.
 * IWielderManifest clears and adds mod wielders, looks one up by name, and lists them through a
 * localization handler.
 */
#region

using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;

#endregion

namespace SongsOfConquest.Common
{
	public interface IWielderLookup
	{
		Action OnChanged { get; set; }

		int Count { get; }

		bool Has(CommanderReference reference);
		bool HasByName(string wielderUniqueName);
		ICommanderDefinition Get(CommanderReference reference);
		ICommanderDefinition GetByName(string wielderUniqueName);
		/// <summary>
		/// The hideCampaign flag controls whether campaign wielders are included in the result.
		/// </summary>
		IEnumerable<ICommanderDefinition> GetAll(bool hideCampaign);
		IEnumerable<ICommanderDefinition> GetByFaction(int index);

		IEnumerable<ICommanderDefinition> GetAllModded();

		/// <summary>
		/// stats defaults to false and specialisations to null, so the basic call needs only the
		/// reference.
		/// </summary>
		CommanderDetails GetDetails(CommanderReference reference, bool stats = false,
			List<IDetails> specialisations = null);

		/// <summary>
		/// A read-only list of the base game's skirmish commander references.
		/// </summary>
		IReadOnlyList<CommanderReference> BaseGameSkirmishCommanders { get; }
	}

	public interface IWielderManifest
	{
		void ClearModWielders();
		void AddModWielder(ICommanderDefinition commander);
		/// <summary>
		/// Follows the Try pattern: returns a bool and gives the definition through an out
		/// parameter.
		/// </summary>
		bool TryGetLocalWielderInByName(string wielderUniqueName, out ICommanderDefinition definition);
		string ListWielders(ILocalizationHandler localizationHandler);
	}
}
