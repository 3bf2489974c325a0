/*
 * Builds a commander's map prefab asynchronously. The wielder lookup instantiates the prefab for
 * the commander's reference, and if the owning team has the EarlyBacker addon, a pet is
 * instantiated under the prefab's transform before the returned Async completes with the prefab.
 * Otherwise the Async completes as soon as the prefab exists.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.Addons;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Commander {
	public class CommanderViewPrefabLoader : ICommanderViewPrefabLoader {
		readonly IWielderLookup _wielderLookup;
		readonly IEarlyBackerPetLoader _earlyBackerPetLoader;
		readonly IClientAdventureFacade _adventureFacade;

		public CommanderViewPrefabLoader(
			IWielderLookup wielderLookup,
			IEarlyBackerPetLoader earlyBackerPetLoader,
			IClientAdventureFacade adventureFacade) {

			_wielderLookup = wielderLookup;
			_earlyBackerPetLoader = earlyBackerPetLoader;
			_adventureFacade = adventureFacade;
		}

		public Async<GameObject> Load(ITeamState team, ICommanderState commander) {
			// Returned immediately and completed later from the callbacks.
			Async<GameObject> async = new();
			_wielderLookup.Get(commander.Reference)
				.InstantiatePrefab()
				.Wait(commanderPrefab => {
					if (_adventureFacade.Teams.DoesTeamOwnAddon(team.Id, SongsOfConquest.Addons.Addon.EarlyBacker)) {
						_earlyBackerPetLoader.InstantiateForCommander(team, commander, commanderPrefab.transform)
							.Wait(() => {
							async.Complete(commanderPrefab);
						});
					} else {
						async.Complete(commanderPrefab);
					}
				});

			return async;
		}
	}
}
