/*
 * Presents an income bacteria's configured income: resources as listed, and each troop income with
 * details resolved through the faction lookup and its research requirement. GetInformation exposes
 * the same definition instance to callers.
 */
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Server.Bacterias
{
    public class IncomeBacteriaTooltipProvider : IBacteriaTooltipProvider
    {
        private IncomeDefinition _income;
        private IFactionLookup _factionLookup;

        public IncomeBacteriaTooltipProvider(IncomeDefinition income, IFactionLookup factionLookup)
        {
            _income = income;
            _factionLookup = factionLookup;
        }

        public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type,
            BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation)
        {
            // The duration, caster and lookup parameters do not affect the result; only the
            // constructor's income is shown.
            return new IncomeDetails()
            {
                Extract = false,
                ResourceIncome = _income.Resources.ToList(),
                TroopIncome = _income.Troops.Select(x =>
                        new TroopIncomeDetails()
                        {
                            Details = _factionLookup.GetTroopDetails(x.Reference.FactionIndex, x.Reference.UnitIndex,
                                x.Reference.Size, x.Reference.UpgradeType, -1),
                            RequiredResearch = x.RequiredResearch,
                        })
                    .ToList(),
            };
        }

        public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup,
            BacteriaCasterInformation? casterInformation = null)
        {
            return new BacteriaInformation()
            {
                Income = _income,
            };
        }
    }
}
