/*
 * Turns a single serialized BattleTroopRestriction into a battle bacteria that places that
 * restriction on its troop while enabled and lifts it when disabled. The installer asset hands its
 * restriction to both the tooltip provider, as a constructor argument, and the bacteria, through a
 * sub-container binding, so both read the same configured value. Tooltips prefer a per-type
 * description and otherwise fill a shared restriction template.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Server.Bacterias
{
    [CreateAssetMenu(fileName = "BattleTroopRestrictionBacteria", menuName = "Commanders/Bacterias/Installers/Troops/BattleTroopRestrictionBacteria")]
    public class BattleTroopRestrictionBacteriaInstaller: BacteriaInstaller
    {
        /// <summary>
        /// The restriction applied by every bacteria this asset installs, set on the asset in the
        /// inspector.
        /// </summary>
        [SerializeField] internal BattleTroopRestriction _restriction;

        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
        {
            // The extra argument fills the provider's BattleTroopRestriction constructor
            // parameter.
            return container.Instantiate<BattleTroopRestrictionBacteriaTooltipProvider>(new object[]{_restriction});
        }

        public override void InstallBattle(DiContainer container, BacteriaTypes types)
        {
            InstallBacteriaFactory<BattleTroopRestrictionBacteria>(container, types, subContainer =>
            {
                subContainer.Bind<BattleTroopRestriction>().FromInstance(_restriction).AsSingle();
            });
        }
    }

    public class BattleTroopRestrictionBacteriaTooltipProvider : IBacteriaTooltipProvider
    {
        private BattleTroopRestriction _restriction;

        public BattleTroopRestrictionBacteriaTooltipProvider(BattleTroopRestriction restriction)
        {
            _restriction = restriction;
        }

        public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation)
        {
            var detail = new PlainTextDetails
            {
                Title = BacteriaReferenceUtility.GetLocalizationNameKey(type).Localize(lh)
            };
            // A type-specific description key wins. Otherwise the restriction's localized name is
            // formatted into the shared BattleStackRestriction template; that name's key is
            // Units/Restrictions/ followed by the restriction's string form.
            if (lh.HasKey(BacteriaReferenceUtility.GetLocalizationNameKeyDescription(type)))
            {
                detail.Text = lh.GetText(BacteriaReferenceUtility.GetLocalizationNameKeyDescription(type));
            }
            else
            {
                var restriction = $"Units/Restrictions/{_restriction}".Localize(lh);
                detail.Text = "Bacterias/BattleStackRestriction/Description".Localize(lh, restriction);
            }
            // Trailing carriage returns and line feeds from either branch are dropped, so the
            // tooltip ends on text.
            detail.Text = detail.Text.TrimEnd(new char[] {'\r', '\n'});
            return detail;
        }

        public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null)
        {
            // Default-constructed information, so nothing is declared as added on use.
            return new BacteriaInformation();
        }
    }
        
    public class BattleTroopRestrictionBacteria : AbstractBattleTroopBacteria
    {
        private BattleTroopRestriction _restriction;

        public BattleTroopRestrictionBacteria(BattleTroopRestriction restriction, Battle.IServerBattleFacade battleFacade): base(battleFacade)
        {
            _restriction = restriction;
        }

        protected override void HandleEnabled()
        {
            // The add is only queued on the change set, not applied here. The matching removal in
            // HandleDisabled uses the same troop id and restriction.
            BacteriaSystemChangeSet.AddRequest(new AddBattleTroopRestrictionCommand.Request(BattleTroop.Id, _restriction));
        }

        protected override void HandleDisabled()
        {
            // With no troop left to hold the restriction, no removal request is queued.
            if (BattleTroop != null)
            {
                BacteriaSystemChangeSet.AddRequest(new RemoveBattleTroopRestrictionCommand.Request(BattleTroop.Id, _restriction));
            }            
        }
    }
}
