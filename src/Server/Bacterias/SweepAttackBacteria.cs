/*
 * Registers the sweep-attack bacteria and its tooltip. The installer asset binds a factory for
 * SweepAttackBacteria with no extra settings and builds the tooltip provider through the
 * container. The provider shows a fixed localized name and description, and the bacteria class
 * itself only forwards the battle facade to its base.
 */
using System;

using UnityEngine;

using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Server.Battle;

using Zenject;

namespace SongsOfConquest.Server.Bacterias
{
	[CreateAssetMenu(fileName = "SweepAttackBacteria", menuName = "Commanders/Bacterias/Installers/Troops/SweepAttackBacteria")]
	public class SweepAttackBacteriaInstaller : BacteriaInstaller
	{
		public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
		{
			return container.Instantiate<SweepAttackBacteriaTooltipProvider>();
		}

		public override void InstallBattle(DiContainer container, BacteriaTypes types)
		{
			InstallBacteriaFactory<SweepAttackBacteria>(container, types);
		}
	}

	public class SweepAttackBacteriaTooltipProvider : IBacteriaTooltipProvider
	{
		private TooltipDescription GetTooltip(ILocalizationHandler lh, BacteriaTypes type)
		{
			var tooltipDesc = "Bacterias/SweepAttack/Description".Localize(lh);
			// Trailing carriage returns and line feeds are trimmed so the tooltip text does not
			// end in blank lines.
			return new TooltipDescription(BacteriaReferenceUtility.GetLocalizationNameKey(type).Localize(lh), tooltipDesc.TrimEnd('\r', '\n'), -1);
		}

		/// <summary>
		/// The duration type, duration length and caster arguments are ignored, so the tooltip
		/// reads the same for every instance.
		/// </summary>
		public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType __, int ___, BacteriaCasterInformation ____)
		{
			var genericDetails = GetTooltip(lh, type);
			return new PlainTextDetails
			{
				Title = genericDetails.Header,
				Text = genericDetails.Text,
			};
		}

		/// <summary>
		/// Returns a default BacteriaInformation with nothing set; no added bacteria is reported.
		/// </summary>
		public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null)
		{
			return new BacteriaInformation();
		}
	}


	public class SweepAttackBacteria : AbstractBattleTroopBacteria
	{
		public SweepAttackBacteria(IServerBattleFacade battleFacade) : base(battleFacade)
		{
		}
	}
}
