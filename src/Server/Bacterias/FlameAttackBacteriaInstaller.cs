/*
 * Defines a flame attack bacteria whose installer binds no settings and whose tooltip is a fixed
 * localized description under the type's localized name. The bacteria class overrides no handlers,
 * so it brings only what AbstractBattleTroopBacteria does.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.Menu.Tooltip;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Bacterias
{
    [CreateAssetMenu(fileName = "FlameAttackBacteria", menuName = "Commanders/Bacterias/Installers/Troops/FlameAttackBacteria")]
    public class FlameAttackBacteriaInstaller : BacteriaInstaller
    {
        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
        {
            return container.Instantiate<FlameAttackBacteriaTooltipProvider>();
        }

        public override void InstallBattle(DiContainer container, BacteriaTypes types)
        {
            // No sub-container setup is passed; the bacteria's only constructor dependency is the
            // battle facade.
            InstallBacteriaFactory<FlameAttackBacteria>(container, types);
        }
    }

    public class FlameAttackBacteriaTooltipProvider : IBacteriaTooltipProvider
    {
        private TooltipDescription GetTooltip(ILocalizationHandler lh, BacteriaTypes type)
        {
            // The description key is fixed, so every type using this provider shows the same text
            // and only the title follows the type.
            string description = "Bacterias/FlameAttack/Description".Localize(lh);
            return new TooltipDescription(BacteriaReferenceUtility.GetLocalizationNameKey(type).Localize(lh), description.TrimEnd(new char[] {'\r', '\n'}));
        }

        /// <summary>
        /// The lookup, duration and caster arguments are discarded.
        /// </summary>
        public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup _, BacteriaTypes type, BacteriaDurationType __, int ___, BacteriaCasterInformation ____)
        {
            var tooltip = GetTooltip(lh, type);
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

    public class FlameAttackBacteria : AbstractBattleTroopBacteria
    {
        /// <summary>
        /// No overrides follow; the constructor only passes the battle facade to the base class.
        /// </summary>
        public FlameAttackBacteria(Battle.IServerBattleFacade battleFacade) : base(battleFacade)
        {
        }
    }
}
