/*
 * Serialized installer assets, one per bacteria type, that BacteriaManifest walks to register
 * bindings and to build the per-type tables BacteriaLookup reads. Inspector fields hold the battle
 * effect, modifier effect, notification style and buff-icon flag, and getters expose them.
 * Subclasses must supply a tooltip provider. The adventure and battle install hooks may be left
 * empty.
 */
using Zenject;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Client.View.VisualDefinitions;
using UnityEngine;
using SongsOfConquest.Common.Details;

namespace SongsOfConquest.Common.Bacterias
{
    public abstract class AbstractBacteriaInstaller : ManifestableObject, IBacteriaInstaller
    {
        [SerializeField]
        [Tooltip("If this is a buff/nerf enable this to show buff/nerf icons on the troops when active")]
        private bool _showBuffOnSelf = true;
        /// <summary>
        /// Both entries default to null. BacteriaLookup returns a stored null as it is, because it
        /// makes its fallback entry only for types that have no key at all.
        /// </summary>
        [SerializeField] private BattleSpecialEffectEntry _battleSpecialEffect = null;
        [SerializeField] private BattleSpecialEffectEntry _bacteriaModifierEffect = null;
        
        [SerializeField, Tooltip("Shows a colored notification with bacteria name")]
        private BacteriaNotificationType bacteriaNotificationType = BacteriaNotificationType.None;
        
        public abstract IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type);

        public virtual void InstallAdventure(DiContainer container, BacteriaTypes type)
        {
            // Not enforced by abstract class, but sometimes we don't need to install anything else.
        }

        public virtual void InstallBattle(DiContainer container, BacteriaTypes types)
        {
            // Not enforced by abstract class, but sometimes we don't need to install anything else.
        }

        public ISpecialEffectEntry GetSpecialEffectEntry()
        {
            return _battleSpecialEffect;
        }

        public ISpecialEffectEntry GetBacteriaModifierEffectEntry()
        {
            return _bacteriaModifierEffect;
        }
        
        public BacteriaNotificationType GetBacteriaNotification()
        {
            return bacteriaNotificationType;
        }

        public bool ShowBuffOnSelf => _showBuffOnSelf;
    }
}
