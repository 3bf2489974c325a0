/*
 * An editor-configured asset that offers a level-up action for an entity that is not pillaged, has
 * a level component and is below its max level. The sound key is the asset's own unless the
 * entity's view component has its own upgrade sound.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions {
	[CreateAssetMenu(fileName = "LevelUpMapEntityDefinition",
		menuName = "Commanders/GameActions/MapEntities/LevelUp")]
	public class LevelUpMapEntityActionProvider : AbstractActionProvider {
		[SerializeField] private UnityEngine.Sprite _levelUpIcon;
		[SerializeField] private string _levelUpSoundKey;
		[SerializeField] private int _actionHUDIndex = -1;

		public override IGameAction[] GetMapEntityActions(DiContainer container, IMapEntity mapEntity) {
			var actions = new List<IGameAction>();
			if (!mapEntity.GetIsPillaged() && mapEntity.TryGetComponent(out ILevelComponent levelComponent)) {
				var soundKey = _levelUpSoundKey;
				if (mapEntity.TryGetComponent(out IViewComponent viewComponent) && viewComponent.HasSpecificUpgradeSound) {
					soundKey = viewComponent.SpecificUpgradeSoundKey;
				}
				// Example: Level 2 with MaxLevel 3 gets the action; Level 3 with MaxLevel 3 gets
				// none.
				if (levelComponent.Level != levelComponent.MaxLevel) {
					var icon = _levelUpIcon;
					var levelUpAction = new LevelUpMapEntityAction(mapEntity.Id, icon, soundKey, _actionHUDIndex);
					container.Inject(levelUpAction);
					actions.Add(levelUpAction);
				}
			}
			return actions.ToArray();
		}
	}
}
