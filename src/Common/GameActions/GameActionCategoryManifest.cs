/*
 * Asset that holds the game action category definitions and looks them up by numeric Id or by enum
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.GameActions {
    [CreateAssetMenu(fileName = "GameActionCategoryManifest", menuName = "Commanders/GameActions/GameActionCategoryManifest")]
    public class GameActionCategoryManifest : AbstractManifest<GameActionCategoryDefinition>, IGameActionCategoryManifest {
        /// <summary>
        /// Builds a new list on every access.
        /// </summary>
        public List<IGameActionCategoryDefinition> GetAll => _objects.Cast<IGameActionCategoryDefinition>().ToList();

        public IGameActionCategoryDefinition GetDefinition(ushort category) {
            // Single throws if no definition, or more than one, has this Id.
            return _objects.Single(x => x.Id == category);
        }

        public IGameActionCategoryDefinition GetDefinition(GameActionCategoryType category) {
            // The enum's numeric value must equal the definition's Id.
            return GetDefinition((ushort)category);
        }
        
        protected override string StripNameForEnum(string name) {
            // Enum names come from asset names with "CategoryDefinition" removed.
            return name.Replace("CategoryDefinition", string.Empty);
        }
    }
}
