/*
 * Declares a bacteria with no behavior of its own beyond the battle troop base, together with its
 * installer and tooltip provider. The installer registers the bacteria factory for battle with no
 * extra bindings and creates the provider with no arguments. The provider shows a fixed localized
 * description under the type's localized name and reports that nothing is added on use.
 */
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Server.Battle;
using UnityEngine;
using Zenject;
using BacteriaInstaller = SongsOfConquest.Common.Bacterias.BacteriaInstaller;

namespace SongsOfConquest.Server.Bacterias
{
    [CreateAssetMenu(fileName = "BarrageAttackBacteria", menuName = "Commanders/Bacterias/Installers/Troops/BarrageAttackBacteria")]
    public class BarrageAttackBacteriaInstaller : BacteriaInstaller
    {
        // =====================================================================
        // Public Methods
        // =====================================================================
        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
        {
            // The provider needs no settings, so it is built with an empty argument list.
            return container.Instantiate<BarrageAttackBacteriaTooltipProvider>(new object[] { });
        }

        public override void InstallBattle(DiContainer container, BacteriaTypes types)
        {
            // No settings binding is needed because the bacteria's constructor takes only the
            // battle facade.
            InstallBacteriaFactory<BarrageAttackBacteria>(container, types);
        }
    }

    public class BarrageAttackBacteriaTooltipProvider : IBacteriaTooltipProvider
    {
        // =====================================================================
        // Private Methods
        // =====================================================================
        private TooltipDescription GetTooltip(ILocalizationHandler lh, BacteriaTypes type)
        {
            // Only the name depends on the bacteria type; the description key is fixed.
            var bacteriaNameKey = BacteriaReferenceUtility.GetLocalizationNameKey(type);
            var desc = "Bacterias/BarrageAttack/Description".Localize(lh);

            return new TooltipDescription(bacteriaNameKey.Localize(lh), desc.TrimEnd('\r', '\n'));
        }

        // =====================================================================
        // Public Methods
        // =====================================================================
        public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType __, int ___, BacteriaCasterInformation ____)
        {
            // Duration, length and caster arguments are ignored, so the same details come back for
            // any of them.
            TooltipDescription tooltip = GetTooltip(lh, type);
            return new PlainTextDetails()
            {
                Title = tooltip.Header,
                Text = tooltip.Text,
            };
        }
        public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null)
        {
            // AddsBacteriaOnUse is false and no added bacteria is set.
            var result = new BacteriaInformation()
            {
                AddsBacteriaOnUse = false,
            };
            return result;
        }
    }

    /// <summary>
    /// Overrides nothing, so every hook stays empty and the base class's only effect is expiring or
    /// disabling it when its troop is killed.
    /// </summary>
    public class BarrageAttackBacteria : AbstractBattleTroopBacteria
    {
        public BarrageAttackBacteria(IServerBattleFacade battleFacade)
            : base(battleFacade)
        {
        }
    }
}
