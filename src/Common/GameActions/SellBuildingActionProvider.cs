/*
 * An editor-configured asset that offers a sell action for any map entity with a building
 * component, and an empty array otherwise. The action gets the asset's icon, sound key and HUD
 * index and is injected before it is returned. Pillage and construction state are not checked
 * here.
 */
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions {
	[CreateAssetMenu(fileName = "SellBuildingActionProvider", menuName = "Commanders/GameActions/MapEntities/Sell Building")]
	public class SellBuildingActionProvider : AbstractActionProvider {
		[SerializeField] private UnityEngine.Sprite _sellIcon;
		[SerializeField] private string _sellSoundKey;
		[SerializeField] private int _actionHUDIndex = -1;

		public override IGameAction[] GetMapEntityActions(DiContainer container, IMapEntity mapEntity) {
			var actions = new List<IGameAction>();
			if (mapEntity.HasComponent <IIsBuildingComponent>()) {
				SellBuildingAction sellBuildingAction = new SellBuildingAction(mapEntity.Id, _sellIcon, _sellSoundKey, _actionHUDIndex);
				container.Inject(sellBuildingAction);
				actions.Add(sellBuildingAction);
			}
			return actions.ToArray();
		}
	}
}
