/*
 * An editor-configured asset that offers one walls upgrade action while an entity's walls
 * component is below its max level. Entities without walls, or with walls at max level, get an
 * empty array. The action is injected before it is returned.
 */
using System;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions {
	[CreateAssetMenu(fileName = "WallsMapEntityDefinition", menuName = "Commanders/GameActions/MapEntities/Walls")]
	public class WallsMapEntityActionProvider : AbstractActionProvider {
		[SerializeField] private UnityEngine.Sprite _levelUpIcon;
		[SerializeField] private string _levelUpSoundKey;
		[SerializeField] private int _actionHUDIndex = -1;

		public override IGameAction[] GetMapEntityActions(DiContainer container, IMapEntity mapEntity) {
			if (mapEntity.TryGetComponent(out IWallsComponent wallsComponent) && wallsComponent.Level != wallsComponent.MaxLevel) {
				var icon = _levelUpIcon;
				var levelUpAction = new WallsMapEntityAction(mapEntity.Id, icon, _levelUpSoundKey, _actionHUDIndex);
				container.Inject(levelUpAction);
				return new IGameAction[] { levelUpAction};
			}
			return Array.Empty<IGameAction>();
		}
	}
}
