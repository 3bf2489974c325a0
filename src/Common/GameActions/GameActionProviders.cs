using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Common.GameActions
{
    /// <summary>
    /// Describes what type of actions are available on this object
    /// </summary>
    [System.Serializable]
    public abstract class AbstractActionProvider : ScriptableObject, IScriptableObjectActionProvider
    {
        /// <summary>
        /// Keeps values saved under the older field name when assets are loaded.
        /// </summary>
        [FormerlySerializedAs("_allowedForActions")]
        [SerializeField, EnumFlag] private MapEntityClaimState _allowedForStates;

        /// <summary>
        /// What states this is available on allowed
        /// </summary>
        /// <returns></returns>
        public MapEntityClaimState AllowedForStates => _allowedForStates;

        /// <summary>
        /// Use When the game wants to do something to a MapEntity, this returns a list of actions
        /// </summary>
        /// <returns></returns>
        public virtual IGameAction[] GetMapEntityActions(DiContainer container, IMapEntity mapEntity)
        {
            // Null rather than an empty array means the provider offers nothing for map entities;
            // callers must handle null.
            return null;
        }

        /// <summary>
        /// Use When the game wants to do something to a commander, this returns a list of actions
        /// </summary>
        /// <returns></returns>
        public virtual IGameAction[] GetCommanderActions(DiContainer container, int commanderId)
        {
            // Same null convention as for map entities.
            return null;
        }
    }

    [CreateAssetMenu(fileName = "GameActionsCategoryDefinition",
        menuName = "Commanders/GameActions/CategoryDefinition")]
    public class GameActionCategoryDefinition : ManifestableObject, IGameActionCategoryDefinition
    {
        [SerializeField] private string _nameKey = "GameActions/UnknownCategory";
        [SerializeField] private Sprite _icon;
        /// <summary>
        /// -1 is the default when no HUD slot is set.
        /// </summary>
        [SerializeField] private int _actionHUDIndex = -1;
        [SerializeField] private string _soundKey = "Adventure_HUDActionCategoryButton";
        [SerializeField] private string _localizationKey = "Adventure_HUDCategory";
        public string NameKey => _nameKey;
        public Sprite Icon => _icon;
        public string SoundKey => _soundKey;
        public string LocalizationKey => _localizationKey;
        public int ActionHUDIndex => _actionHUDIndex;
    }
}
