/*
 * An editor-configured asset that offers a cancel-construction action for a map entity only while
 * it is constructing, and an empty array otherwise. The action gets the asset's icon, sound key
 * and HUD index, and it is injected before it is returned so its facade field is filled.
 */
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions {
	[CreateAssetMenu(
		fileName = "CancelConstructionActionProvider",
		menuName = "Commanders/GameActions/MapEntities/Cancel Construction")]
	public class CancelConstructionActionProvider : AbstractActionProvider {
		[SerializeField] private UnityEngine.Sprite _sellIcon;
		[SerializeField] private string _sellSoundKey;
		[SerializeField] private int _actionHUDIndex = -1;

		public override IGameAction[] GetMapEntityActions(DiContainer container, IMapEntity mapEntity) {
			var actions = new List<IGameAction>();
			if (mapEntity.GetIsConstructing()) {
				CancelConstructionAction sellBuildingAction = new CancelConstructionAction(mapEntity.Id, _sellIcon, _sellSoundKey, _actionHUDIndex);
				container.Inject(sellBuildingAction);
				actions.Add(sellBuildingAction);
			}
			return actions.ToArray();
		}
	}
}
