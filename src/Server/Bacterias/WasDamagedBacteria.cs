/*
 * Bacteria that gives its troop a configured follow-up bacteria when the troop takes damage and
 * its size afterwards is still above zero. The installer asset holds a single Settings object. It
 * binds that object into the factory sub-container so each WasDamagedBacteria receives it, and
 * passes it to the tooltip provider. The provider's text and GetInformation both describe the
 * added bacteria from the same type and duration that the runtime add uses.
 */
using System;
using System.Linq;

using UnityEngine;

using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Localization;

using Zenject;

namespace SongsOfConquest.Server.Bacterias
{
	[CreateAssetMenu(fileName = "WasDamagedBacteria", menuName = "Commanders/Bacterias/Installers/Troops/WasDamagedBacteria")]
	public class WasDamagedBacteriaInstaller : BacteriaInstaller
	{
		[Serializable]
		public class Settings
		{
			/// <summary>
			/// Type and duration shared by the runtime add, the tooltip text and GetInformation, so
			/// one edit changes all of them.
			/// </summary>
			[SerializeField] public BacteriaTypes BacteriaToAddWhenDamaged;
			[SerializeField] public BacteriaDuration DurationOfBacteriaToAdd = new();
		}

		/// <summary>
		/// The same instance reaches the tooltip provider and every bacteria the factory creates.
		/// </summary>
		[SerializeField] internal Settings _settings;

		public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
		{
			return container.Instantiate<WasDamagedBacteriaTooltipProvider>(new object[] { _settings });
		}

		public override void InstallBattle(DiContainer container, BacteriaTypes types)
		{
			// Binding Settings here is what supplies the settings parameter of
			// WasDamagedBacteria's constructor.
			InstallBacteriaFactory<WasDamagedBacteria>(container, types, (subContainer) => 
			{
				subContainer.Bind<Settings>().FromInstance(_settings).AsSingle();
			});
		}
	}

	public class WasDamagedBacteriaTooltipProvider : IBacteriaTooltipProvider
	{
		private WasDamagedBacteriaInstaller.Settings _settings;

		public WasDamagedBacteriaTooltipProvider(WasDamagedBacteriaInstaller.Settings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}
			_settings = settings;
		}

		private TooltipDescription GetTooltip(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaCasterInformation casterInformation)
		{
			// The localized damage sentence, a newline, then the added bacteria's description
			// rendered with the caller's caster information; trailing line breaks are trimmed
			// before the tooltip is built.
			var amountDetails = "Bacterias/WasDamagedBacteria/Description".Localize(lh) + "\n" + bacteriaLookup.GetDetails(_settings.BacteriaToAddWhenDamaged, _settings.DurationOfBacteriaToAdd.Type, _settings.DurationOfBacteriaToAdd.Duration, casterInformation).GetBacteriaDescription(lh);
			return new TooltipDescription(BacteriaReferenceUtility.GetLocalizationNameKey(type).Localize(lh), amountDetails.TrimEnd('\r', '\n'), -1);
		}

		public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation)
		{
			var genericDetails = GetTooltip(lh, bacteriaLookup, type, casterInformation);
			return new PlainTextDetails
			{
				Title = genericDetails.Header,
				Text = genericDetails.Text,
			};
		}

		public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null)
		{
			// Reports the added bacteria as a serializable definition with the configured type and
			// duration.
			var addedBacteria = new SerializableBacteriaDef { BacteriaType = _settings.BacteriaToAddWhenDamaged };
			addedBacteria.SetDuration(_settings.DurationOfBacteriaToAdd);
			var information = new BacteriaInformation
			{
				AddsBacteriaOnUse = true,
				AddedBacteriaOnUse = addedBacteria,
			};
			return information;
		}
	}

	public class WasDamagedBacteria : AbstractBattleTroopBacteria
	{
		private WasDamagedBacteriaInstaller.Settings _settings;

		public WasDamagedBacteria(WasDamagedBacteriaInstaller.Settings settings, IServerBattleFacade battleFacade) : base(battleFacade)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}
			_settings = settings;
		}

		protected override void HandleWasDamaged(DamageResult damageResponse)
		{
			// Damage that leaves the troop at size 0 adds nothing. For example, SizeAfter 3
			// continues to the duplicate check, while SizeAfter 0 returns at once.
			if (damageResponse.SizeAfter > 0)
			{
				// Stops a second copy from being added. Skips the add if the troop
				// already holds one or more of that type.
				if (!BattleTroop.Bacterias.Any(x => x.BacteriaType == _settings.BacteriaToAddWhenDamaged))
				{
					// Level and spell damage power of the troop's own commander, read when the
					// damage lands, scale the added bacteria.
					var caster = _battleFacade.Commanders.Get(BattleTroop.CommanderId);
					BacteriaSystemChangeSet.AddBacteria(BattleTroop.Id, BattleTroop.GetType(), _settings.BacteriaToAddWhenDamaged,
					                                    new BacteriaDuration(_settings.DurationOfBacteriaToAdd.Type, _settings.DurationOfBacteriaToAdd.Duration),
					                                    new BacteriaCasterInformation{ ScalingLevel = caster.Level, SpellDamagePowerPercent = caster.Stats.SpellDamagePowerPercent.GetValue() });
				}
			}
		}
	}
}
