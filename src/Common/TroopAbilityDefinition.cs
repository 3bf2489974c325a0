/*
 * Holds the designer-edited data for one troop ability as a Unity asset and exposes it read-only
 * through ITroopAbilityDefinition. The data covers display and sound keys, the icon, movement
 * cost, the bacterias to add to the troop state, what to summon and how it scales, targeting,
 * special effects and timing delays. Nothing is computed here: besides Bacterias, which copies its
 * list, each property returns its serialized field as stored.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common
{
    [CreateAssetMenu(fileName = "TroopAbilityDefinition", menuName = "Commanders/Troop Abilities/Troop Ability Definition")]
    public class TroopAbilityDefinition : ManifestableObject, ITroopAbilityDefinition
    {
        [SerializeField] private string _nameKey;
        [SerializeField] private string _descriptionKey;
        [SerializeField] private string _soundKey;
        
        [Tooltip("The icon in the UI")]
        [SerializeField] private Sprite _icon;
        [SerializeField] private TroopAbilitySummonScaling _summonScalingType;
        
        [Tooltip("The amount of movement it costs to perform the troop ability")]
        [SerializeField] int _movementCost = 1;
        
        [Tooltip("The bacterias that will be added to the troop state")]
        [SerializeField] private List<SerializableBacteriaDef> _bacterias = new();
        /// <summary>
        /// None by default, so a new ability summons no map entity unless this is set.
        /// </summary>
        [SerializeField] private BattleMapEntities _mapEntityToSummon = BattleMapEntities.None;
        /// <summary>
        /// The default summon target is built from TroopType.Standard, 0 and
        /// TroopUpgradeType.Vanilla.
        /// </summary>
        [SerializeField] private TroopReference _troopToSummon = new (TroopType.Standard, 0, TroopUpgradeType.Vanilla);

        [Tooltip("The category of the troop ability")]
        [SerializeField] TroopAbilityCategory _category;
        [SerializeField] BattleSpecialEffectType _specialEffect = BattleSpecialEffectType.None;
        [SerializeField] BattleSpecialEffectType _summonEffect;
        [SerializeField] TroopAbilityTargeting _targeting;
        [SerializeField] float _delayBeforeAbilityEffects;
        [SerializeField] float _delayBeforeNewTurn;
        [SerializeField] bool _triggersReload;
        
        public string NameKey => _nameKey;

        public string DescriptionKey => _descriptionKey;

        public string SoundKey => _soundKey;

        public Sprite Icon => _icon;

        public TroopAbilityCategory Category => _category;

        public int MovementCost => _movementCost;

        /// <summary>
        /// ToArray builds a new array on every read. Callers can change the result without touching
        /// the asset's list, at the cost of one allocation per call.
        /// </summary>
        public SerializableBacteriaDef[] Bacterias => _bacterias.ToArray();

        public BattleMapEntities MapEntityToSummon => _mapEntityToSummon;

        public TroopReference TroopToSummon => _troopToSummon;

        public TroopAbilitySummonScaling SummonScalingType => _summonScalingType;

        public BattleSpecialEffectType SpecialEffect => _specialEffect;

        public BattleSpecialEffectType SummonEffect => _summonEffect;

        public TroopAbilityTargeting Targeting => _targeting;

        public bool TriggersReload => _triggersReload;

        public float DelayBeforeAbilityEffects => _delayBeforeAbilityEffects;

        public float DelayBeforeNewTurn => _delayBeforeNewTurn;
    }
}
