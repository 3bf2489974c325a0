/*
 * Configurable asset that defines a generic bacteria: its modifiers, one custom effect with
 * primary and secondary values, damage type, scaling and aura settings. From the same serialized
 * fields it builds the tooltip provider, the adventure factory for GenericAdventureBacteria and
 * the battle factory for GenericBattleBacteria. The GenericBacteriaCustomEffectData is assembled
 * separately in three places with the same fields, so a new field must be added to all three or
 * tooltips and runtime will disagree.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Server.Bacterias.Utilities;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Bacterias
{
    [CreateAssetMenu(fileName = "GenericBacteria", menuName = "Commanders/Bacterias/Installers/Generic")]
    public class GenericBacteriaInstaller : BacteriaInstaller
    {
        /// <summary>
        /// This list object is handed to the adventure and battle sub-containers as is; the tooltip
        /// provider copies it only when building results.
        /// </summary>
        [SerializeField] internal List<BacteriaModifierData> _modifierData = new List<BacteriaModifierData>();
        /// <summary>
        /// When true, the battle bacteria runs its effect as soon as it initializes. Otherwise the
        /// first run waits for the owner's turn in a later round.
        /// </summary>
        [SerializeField] internal bool _executeCustomEffectOnInfection = true;
        [SerializeField] internal GenericBacteriaCustomEffect _customEffect;
        /// <summary>
        /// Opts out of spell-power scaling in GetScaledCustomEffectValue.
        /// </summary>
        [SerializeField] internal bool _isNotAffectedBySpellPower;
        /// <summary>
        /// Only used by the battle installation and by tooltips, and only when the custom effect is
        /// Aura.
        /// </summary>
        [SerializeField] internal BacteriaAuraSettings _auraSettings = new BacteriaAuraSettings();
        [SerializeField] internal ScalingLevelEffect _scalingLevelEffect;
        /// <summary>
        /// Primary amount, for example damage, kill count or push distance. Scaling and spell power
        /// change it for every effect except Push.
        /// </summary>
        [SerializeField] internal int _customEffectValue;
        [SerializeField] internal int _secondaryCustomEffectValue;
        /// <summary>
        /// Defaults to Spell, which makes spell power apply unless _isNotAffectedBySpellPower is
        /// set.
        /// </summary>
        [SerializeField] internal DamageType _damageType = DamageType.Spell;

        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
        {
            // Instantiate matches these extra arguments to the provider's constructor by type. The
            // container supplies IFactionLookup.
            return container.Instantiate<GenericBacteriaTooltipProvider>(new object[]
            {
                _modifierData,
                new GenericBacteriaCustomEffectData()
                {
                    CustomEffect = _customEffect,
                    CustomEffectValue = _customEffectValue,
                    SecondaryCustomEffectValue = _secondaryCustomEffectValue,
                    DamageType = _damageType,
                    ExecuteOnInfection = _executeCustomEffectOnInfection,
                    IsNotAffectedBySpellPower = _isNotAffectedBySpellPower,
                    ScalingLevelEffect = _scalingLevelEffect
                },
                _auraSettings
            });
        }

        #region INSTALLATION

        /// <summary>
        /// The adventure sub-container gets only the modifier list and effect data. Aura settings
        /// and the bacteria type are bound for battle only.
        /// </summary>
        public override void InstallAdventure(DiContainer container, BacteriaTypes types)
        {
            InstallBacteriaFactory<GenericAdventureBacteria>(container, types,
                subContainer =>
                {
                    subContainer.Bind<List<BacteriaModifierData>>().FromInstance(_modifierData).AsSingle();
                    subContainer.Bind<GenericBacteriaCustomEffectData>().FromInstance(new GenericBacteriaCustomEffectData()
                    {
                        CustomEffect = _customEffect,
                        CustomEffectValue = _customEffectValue,
                        SecondaryCustomEffectValue = _secondaryCustomEffectValue,
                        DamageType = _damageType,
                        ExecuteOnInfection = _executeCustomEffectOnInfection,
                        IsNotAffectedBySpellPower = _isNotAffectedBySpellPower,
                        ScalingLevelEffect = _scalingLevelEffect
                    }).AsSingle();
                });
        }

        /// <summary>
        /// Battle bacteria also need the aura settings and their own BacteriaTypes, which is taken
        /// from this installer's Id.
        /// </summary>
        public override void InstallBattle(DiContainer container, BacteriaTypes types)
        {
            InstallBacteriaFactory<GenericBattleBacteria>(container, types,
                subContainer =>
                {
                    subContainer.Bind<BacteriaAuraSettings>().FromInstance(_auraSettings).AsSingle();
                    subContainer.Bind<List<BacteriaModifierData>>().FromInstance(_modifierData).AsSingle();
                    // The installer's Id is cast directly to BacteriaTypes. The battle bacteria
                    // passes this type as the source of the damage and attack requests it queues.
                    subContainer.Bind<BacteriaTypes>().FromInstance((BacteriaTypes)Id).AsSingle();
                    subContainer.Bind<GenericBacteriaCustomEffectData>().FromInstance(new GenericBacteriaCustomEffectData()
                    {
                        CustomEffect = _customEffect,
                        CustomEffectValue = _customEffectValue,
                        SecondaryCustomEffectValue = _secondaryCustomEffectValue,
                        DamageType = _damageType,
                        ExecuteOnInfection = _executeCustomEffectOnInfection,
                        IsNotAffectedBySpellPower = _isNotAffectedBySpellPower,
                        ScalingLevelEffect = _scalingLevelEffect
                    }).AsSingle();
                });
        }

        #endregion
        
        
        
        // ##############################################################################
        // UNITY TO CREATOR INPUT METHODS
        // ##############################################################################
        
        
        
        private bool ShouldShowDamageTypeEditor()
        {
            // True for Damage and KillAmount, the two effects whose troop requests carry the
            // configured damage type. ChainFromTarget and map entity damage always use Spell.
            return _customEffect == GenericBacteriaCustomEffect.Damage || _customEffect == GenericBacteriaCustomEffect.KillAmount;
        }
    }
}
