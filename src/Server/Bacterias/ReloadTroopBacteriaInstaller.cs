/*
 * Puts the Reloading restriction on a troop after it fires a ranged attack or uses an ability
 * marked TriggersReload, and takes the restriction off at a later turn end. The attack and ability
 * handlers only raise _shouldReload. HandleDidEndTurn turns that flag into the restriction and
 * starts counting turns, and HandleDidGetTurn counts them. ClearRestrictions removes the
 * restriction once at least one turn has begun since it was added.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.Menu.Tooltip;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Bacterias
{
    [CreateAssetMenu(fileName = "ReloadTroopBacteria", menuName = "Commanders/Bacterias/Installers/Troops/ReloadTroopBacteria")]
    public class ReloadTroopBacteriaInstaller : BacteriaInstaller
    {
        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
        {
            return container.Instantiate<ReloadTroopActionTooltipProvider>();
        }

        public override void InstallBattle(DiContainer container, BacteriaTypes types)
        {
            InstallBacteriaFactory<ReloadTroopBacteria>(container, types);
        }
    }

    public class ReloadTroopActionTooltipProvider : IBacteriaTooltipProvider
    {
        private TooltipDescription GetTooltip(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type)
        {
            // The title and text come from fixed Reload keys, so the type and lookup arguments
            // have no effect.
            return new TooltipDescription("Bacterias/Reload".Localize(lh), "Bacterias/Reload/Description".Localize(lh).TrimEnd(new char[] {'\r', '\n'}));
        }

        public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation)
        {
            var tooltip = GetTooltip(lh, bacteriaLookup, type);
            return new PlainTextDetails
            {
                Title = tooltip.Header,
                Text = tooltip.Text
            };
        }

        public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null)
        {
            return new BacteriaInformation();
        }
    }
        
    public class ReloadTroopBacteria : AbstractBattleTroopBacteria
    {
        private ITroopAbilityUtility _abilityUtility;
        /// <summary>
        /// True from the turn end that added the Reloading restriction until the request to remove
        /// it is queued.
        /// </summary>
        private bool _isReloading;
        private bool _shouldReload;
        /// <summary>
        /// Counts the turns started since the restriction was added; removal waits until this is
        /// above zero.
        /// </summary>
        private int _reloadCount;

        public ReloadTroopBacteria(Battle.IServerBattleFacade battleFacade, ITroopAbilityUtility abilityUtility) : base(battleFacade)
        {
            _abilityUtility = abilityUtility;
        }

        protected override void HandleInitialize()
        {
            // Only _isReloading is reset here; _shouldReload and _reloadCount keep their current
            // values.
            _isReloading = false;
        }

        protected override void HandleDidGetTurn()
        {
            if (_isReloading)
            {
                _reloadCount ++;
            }
        }

        protected override void HandleDidEndTurn()
        {
            // Trace: the troop shoots in turn 1, so this turn end adds Reloading with a count of
            // 0. Turn 2 starts and the count becomes 1. At the end of turn 2, with no new shot,
            // the else branch removes the restriction.
            if (_shouldReload)
            {
                BacteriaSystemChangeSet.AddRequest(new AddBattleTroopRestrictionCommand.Request(BattleTroop.Id, BattleTroopRestriction.Reloading));
                _reloadCount = 0;
                _isReloading = true;
                _shouldReload = false;
            }
            else
            {
                ClearRestrictions();
            }
        }

        protected override void HandleDidAttack(AttackTrigger attackTrigger, DamageResult damageResponse)
        {
            // Retaliation shots and non-ranged damage do not start a reload.
            if (attackTrigger != AttackTrigger.Retaliation && damageResponse.Type == DamageType.Ranged)
            {
                _shouldReload = true;
            }
        }

        protected override void HandleUsedAbility(TroopAbilityType abilityType)
        {
            if (_abilityUtility.GetAbilityDefinition(abilityType).TriggersReload)
            {
                _shouldReload = true;
            }
        }
        
        protected override void HandleDispose()
        {
            // Disposal removes the restriction under the same conditions, so it stays in place if
            // no turn has started since it was added.
            ClearRestrictions();
        }


        private void ClearRestrictions()
        {
            if (_isReloading && _reloadCount > 0 && BattleTroop != null)
            {
                BacteriaSystemChangeSet.AddRequest(new RemoveBattleTroopRestrictionCommand.Request(BattleTroop.Id, BattleTroopRestriction.Reloading));
                _isReloading = false;    
            }
        }
    }
}
