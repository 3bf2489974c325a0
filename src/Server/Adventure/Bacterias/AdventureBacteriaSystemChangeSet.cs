/*
 * Converts changes collected by the bacteria system into adventure command requests. It builds one
 * request each for added bacteria, modifier changes and removed bacteria. Modifier changes whose
 * target has no owner in the adventure facade are dropped.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure.Bacterias;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Bacterias;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Server.Adventure.Bacterias
{
	public class AdventureBacteriaSystemChangeSet : AbstractBacteriaSystemChangeSet
	{
		private ICommonAdventureFacade _adventureFacade;

		public AdventureBacteriaSystemChangeSet(ICommonAdventureFacade adventureFacade)
		{
			_adventureFacade = adventureFacade;
		}

		protected override ICommandRequest CreateAddBacteriaCommand(IEnumerable<AddBacteriaCommandEntry> entries)
		{
			return new AddAdventureBacteriaCommand.Request(entries.ToArray());
		}

		protected override ICommandRequest CreateModifierChangeCommand(List<ModifierChangeSet> changeSets)
		{
			// Each target is resolved from its id and type name; when no target remains, null is
			// returned instead of an empty request.
			var modifierChanges = changeSets.Where(x => _adventureFacade.Bacterias.GetOwner(x.TargetId, Type.GetType(x.TargetTypeName)) != null).ToArray();
			if (modifierChanges.Length > 0)
			{
				return new ChangeAdventureBacteriaModifierCommand.Request(modifierChanges);
			}
			return null;
		}

		protected override ICommandRequest CreateRemoveBacteriaCommand(IEnumerable<(int, Type, BacteriaReference)> entries)
		{
			return new RemoveAdventureBacteriaCommand.Request(entries.Select(
			e => new RemoveAdventureBacteriaCommand.Mapping
			{
				StateId = e.Item1,
				StateTypeName = e.Item2.AssemblyQualifiedName,
				BacteriaReference = e.Item3
			}).ToList());
		}
	}
}
