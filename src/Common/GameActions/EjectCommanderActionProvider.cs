/*
 * An editor-configured asset that offers an eject action only when the entity has a commander
 * storage component holding a commander, and an empty array otherwise. The action gets the asset's
 * icon, sound key and HUD index and is injected before it is returned.
 */
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions {
	[CreateAssetMenu(
		fileName = "EjectCommanderActionProvider",
		menuName = "Commanders/GameActions/MapEntities/Eject Commander")]
	public class EjectCommanderActionProvider : AbstractActionProvider {
		[SerializeField] private UnityEngine.Sprite _ejectIcon;
		[SerializeField] private string _ejectSoundKey;

		[SerializeField] private int _actionHUDIndex = -1;

		public override IGameAction[] GetMapEntityActions(DiContainer container, IMapEntity mapEntity) {
			var actions = new List<IGameAction>();
			// HasStoredCommander is read only after the component is found and not null; the
			// short-circuit order makes that hold.
			if (mapEntity.TryGetComponent(out ICommanderStorageComponent storageComponent) && storageComponent != null && storageComponent.HasStoredCommander) {
				EjectCommanderAction sellBuildingAction = new EjectCommanderAction(mapEntity, _ejectIcon, _ejectSoundKey, _actionHUDIndex);
				container.Inject(sellBuildingAction);
				actions.Add(sellBuildingAction);
			}
			return actions.ToArray();
		}
	}
}
