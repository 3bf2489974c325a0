/*
 * Bacteria that gives its troop another configured bacteria whenever that troop moves in battle. A
 * ScriptableObject installer holds the Settings, binds them into the factory sub-container for
 * TroopMovedBacteria and passes them to the tooltip provider, so all three read the same object.
 * The provider's text switches between a per-step and a per-move description and appends the
 * details of the added bacteria. At runtime the bacteria adds one copy per move or one per step,
 * subject to the stackable rule enforced in its constructor.
 */
using System;
using System.Linq;

using UnityEngine;

using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Server.Battle;

using Fennelia.Pathfinding;
using Zenject;

namespace SongsOfConquest.Server.Bacterias
{
	[CreateAssetMenu(fileName = "TroopMovedBacteria", menuName = "Commanders/Bacterias/Installers/Troops/TroopMovedBacteria")]
	public class TroopMovedBacteriaInstaller : BacteriaInstaller
	{
		[Serializable]
		public class Settings
		{
			/// <summary>
			/// Type and duration of the bacteria added on movement; the same pair drives the
			/// runtime add, the tooltip and GetInformation.
			/// </summary>
			public BacteriaTypes BacteriaToAddWhenMoving;
			public BacteriaDuration DurationOfBacteriaToAdd = new();
			/// <summary>
			/// When false, no copy is added while the troop already holds any bacteria of that
			/// type; AddForEveryStep requires this to be true.
			/// </summary>
			public bool IsStackable;
			[SerializeField] public bool AddForEveryStep;
		}

		[SerializeField] internal Settings _settings;

		public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
		{
			return container.Instantiate<TroopMovedBacteriaTooltipProvider>(new object[] { _settings });
		}

		public override void InstallBattle(DiContainer container, BacteriaTypes types)
		{
			InstallBacteriaFactory<TroopMovedBacteria>(container, types, (subContainer) =>
			{
				// Gives each created TroopMovedBacteria the installer's Settings instance through
				// its constructor.
				subContainer.Bind<Settings>().FromInstance(_settings).AsSingle();
			});
		}
	}

	public class TroopMovedBacteriaTooltipProvider : IBacteriaTooltipProvider
	{
		private TroopMovedBacteriaInstaller.Settings _settings;

		public TroopMovedBacteriaTooltipProvider(TroopMovedBacteriaInstaller.Settings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}
			_settings = settings;
		}

		public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation)
		{
			var tooltipString = string.Empty;
			if (_settings.AddForEveryStep)
			{
				tooltipString = "Bacterias/TroopMovedBacteria/Description/EachStep".Localize(lh);
			}
			else
			{
				tooltipString = "Bacterias/TroopMovedBacteria/Description/OneMovement".Localize(lh);
			}
			// Text layout: the movement sentence, a newline, then the added bacteria's own
			// description rendered with the given caster information; trailing line breaks are
			// trimmed on the next line.
			var amountDetails = $"{tooltipString}\n{bacteriaLookup.GetDetails(_settings.BacteriaToAddWhenMoving, _settings.DurationOfBacteriaToAdd.Type, _settings.DurationOfBacteriaToAdd.Duration, casterInformation).GetBacteriaDescription(lh)}";
			var tooltip = new TooltipDescription(BacteriaReferenceUtility.GetLocalizationNameKey(type).Localize(lh), amountDetails.TrimEnd('\r', '\n'), -1);
			return new PlainTextDetails
			{
				Title = tooltip.Header,
				Text = tooltip.Text,
			};
		}

		public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null)
		{
			var addedBacteria = new SerializableBacteriaDef { BacteriaType = _settings.BacteriaToAddWhenMoving };
			addedBacteria.SetDuration(_settings.DurationOfBacteriaToAdd);
			var information = new BacteriaInformation
			{
				AddsBacteriaOnUse = true,
				AddedBacteriaOnUse = addedBacteria,
			};
			return information;
		}
	}

	public class TroopMovedBacteria : AbstractBattleTroopBacteria
	{
		private TroopMovedBacteriaInstaller.Settings _settings;

		public TroopMovedBacteria(IServerBattleFacade battleFacade, TroopMovedBacteriaInstaller.Settings settings) : base(battleFacade)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}
			_settings = settings;
			// Per-step adding can put several copies on the troop in one move, which a
			// non-stackable setup cannot hold, so the combination is rejected at construction.
			if (_settings.AddForEveryStep && !_settings.IsStackable)
			{
				throw new ArgumentException("Erroneous setup: Cannot add bacteria for every step if not stackable");
			}
		}

		protected override void HandleAnyStackMoved(IBattleTroopState stackThatMoved, PathNode[] path)
		{
			// Movement of any other stack is ignored.
			if (stackThatMoved != BattleTroop)
			{
				return;
			}
			if (!_settings.IsStackable && BattleTroop.Bacterias.Any(x => x.BacteriaType == _settings.BacteriaToAddWhenMoving))
			{
				//not stackable and already has bacteria: skip
				return;
			}
			// Example: with AddForEveryStep, a path of 4 nodes gives 3 passes and so 3 copies; a
			// path of 1 or 0 nodes gives 0 or -1 passes and adds nothing.
			var passes = _settings.AddForEveryStep ? path.Length - 1 : 1;
			var caster = _battleFacade.Commanders.Get(BattleTroop.CommanderId);
			for (var i = 0; i < passes; i++)
			{
				BacteriaSystemChangeSet.AddBacteria(BattleTroop.Id, typeof(IBattleTroopState), _settings.BacteriaToAddWhenMoving,
				                                    new BacteriaDuration(_settings.DurationOfBacteriaToAdd.Type, _settings.DurationOfBacteriaToAdd.Duration),
				                                    new BacteriaCasterInformation { ScalingLevel = caster.Level, SpellDamagePowerPercent = caster.Stats.SpellDamagePowerPercent.GetValue() });
			}
		}
	}
}
