/*
 * When the owning troop attacks, adds a configured bacteria for a configured duration, either to
 * the troop that was hit or to the attacker itself. The installer asset's Settings object is
 * passed to the tooltip provider as a constructor argument and bound into the sub-container for
 * the bacteria, so tooltip text and battle behaviour read the same values. The tooltip either uses
 * a per-type description or combines a generic sentence with the description of the bacteria that
 * will be added.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.Menu.Tooltip;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Server.Bacterias
{
    [CreateAssetMenu(fileName = "DidAttackBacteria", menuName = "Commanders/Bacterias/Installers/Troops/DidAttackBacteria")]
    public class DidAttackBacteriaInstaller : BacteriaInstaller
    {
        [Serializable] public class Settings
        {
            /// <summary>
            /// Data saved under the name BacteriaToAddWhenAttackingOnOpponent still loads into this
            /// field.
            /// </summary>
            [FormerlySerializedAs("BacteriaToAddWhenAttackingOnOpponent")]
            public BacteriaTypes BacteriaToAddWhenAttacking;
            public BacteriaDuration DurationOfBacteriaToAdd = new BacteriaDuration();
            public bool IsStackable;
            public bool AddOnSelf;
            /// <summary>
            /// When true, the added bacteria's scaling level is the damage dealt times
            /// PercentOfDamageToLevelScaling percent, instead of the commander's level.
            /// </summary>
            public bool UseDamageAsLevelScaling;
            [SerializeField] public int PercentOfDamageToLevelScaling;
        }

        [SerializeField] internal Settings _settings;

        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
        {
            return container.Instantiate<DidAttackBacteriaTooltipProvider>(new object[]{_settings});
        }

        public override void InstallBattle(DiContainer container, BacteriaTypes types)
        {
            InstallBacteriaFactory<DidAttackBacteria>(container, types, subContainer =>
            {
                subContainer.Bind<Settings>().FromInstance(_settings).AsSingle();
            });
        }
    }

    public class DidAttackBacteriaTooltipProvider : IBacteriaTooltipProvider
    {
        private DidAttackBacteriaInstaller.Settings _settings;
        
        public DidAttackBacteriaTooltipProvider(DidAttackBacteriaInstaller.Settings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            _settings = settings;
        }

        private TooltipDescription GetTooltip(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaCasterInformation casterInformation)
        {
            string description;
            string keyName = BacteriaReferenceUtility.GetLocalizationNameKey(type);
            // A custom Description key under the type's name key overrides the generated text.
            if (lh.HasKey(keyName + "/Description"))
            {
                description = lh.GetText(keyName + "/Description");
            }
            else
            {
                // The generated text is the self or opponent variant of the generic sentence, then
                // a newline, then the details of the bacteria to add. Those details are looked up
                // with the configured duration and the given caster information.
                description = (_settings.AddOnSelf ? "Bacterias/DidAttackBacteriaOnSelf/Description" : "Bacterias/DidAttackBacteria/Description")
                    .Localize(lh) + "\n" + DetailUtilities.GetBacteriaDescription(bacteriaLookup.GetDetails(_settings.BacteriaToAddWhenAttacking, _settings.DurationOfBacteriaToAdd.Type, _settings.DurationOfBacteriaToAdd.Duration, casterInformation), lh);
            }

            return new TooltipDescription(keyName.Localize(lh), description.TrimEnd(new char[] {'\r', '\n'}));
        }

        public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation)
        {
            // The durationType and durationLength arguments are not used; the text depends only on
            // Settings and the caster information.
            var tooltip = GetTooltip(lh, bacteriaLookup, type, casterInformation);
            return new PlainTextDetails
            {
                Title = tooltip.Header,
                Text = tooltip.Text
            };
        }

        public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null)
        {
            var bacteriaToAdd = new SerializableBacteriaDef
            {
                BacteriaType = _settings.BacteriaToAddWhenAttacking
            };
            bacteriaToAdd.SetDuration(_settings.DurationOfBacteriaToAdd);
            
            // AddsBacteriaOnUse reflects only AddOnSelf, while AddedBacteriaOnUse always carries
            // the configured type and duration.
            return new BacteriaInformation
            {
                AddsBacteriaOnUse = _settings.AddOnSelf,
                AddedBacteriaOnUse = bacteriaToAdd
            };
        }
    }

    public class DidAttackBacteria : AbstractBattleTroopBacteria
    {
        private DidAttackBacteriaInstaller.Settings _settings;

        public DidAttackBacteria(Battle.IServerBattleFacade battleFacade, DidAttackBacteriaInstaller.Settings settings): base(battleFacade)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            _settings = settings;
        }

        protected override void HandleDidAttack(AttackTrigger attackTrigger, DamageResult damageResponse)
        {
            // When the bacteria goes to the target, an attack that left the target with size zero
            // or less adds nothing. With AddOnSelf the attack still counts.
            if (!_settings.AddOnSelf && damageResponse.SizeAfter <= 0)
            {
                return;
            }
            
            var enemy = _battleFacade.Troops.Get(damageResponse.StateId);
            // The hit troop must still be found by id, even when the bacteria goes to the
            // attacker.
            if (enemy == null)
            {
                return;
            }

            var battleTroopState = _settings.AddOnSelf ? BattleTroop : enemy;
            
            if (!_settings.IsStackable)
            {
                // A non-stackable type is not added again while one or more copies are present.
                if (battleTroopState.Bacterias.Any(x=> x.BacteriaType == _settings.BacteriaToAddWhenAttacking))
                {
                    return;
                }
            }

            // Scaling and spell power come from the commander of the attacking troop, whichever
            // troop receives the bacteria.
            var commander = _battleFacade.Commanders.Get(BattleTroop.CommanderId);
            // Example with damage scaling: 45 damage at 50 percent gives 22.5, rounded up to 23.
            // Without damage scaling the commander's level is used.
            var creationParameters = new BacteriaCasterInformation()
            {
                ScalingLevel = _settings.UseDamageAsLevelScaling ? 
                                Mathf.CeilToInt(damageResponse.Damage * (_settings.PercentOfDamageToLevelScaling / 100.0f)) :
                                commander.Level,
                SpellDamagePowerPercent = commander.Stats.SpellDamagePowerPercent.GetValue()
            };
            // The bacteria is registered against the IBattleTroopState type on the chosen troop's
            // id.
            BacteriaSystemChangeSet.AddBacteria(battleTroopState.Id, typeof(IBattleTroopState), _settings.BacteriaToAddWhenAttacking, 
                new BacteriaDuration(_settings.DurationOfBacteriaToAdd.Type, _settings.DurationOfBacteriaToAdd.Duration),
                creationParameters);
        }
    }    
}
