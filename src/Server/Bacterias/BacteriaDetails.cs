/*
 * Builds the localized text shown in detail panels for bacteria. The text is pushed into an
 * IDetailsDrawer or returned as strings. BacteriaDetails draws a name, a description, modifier
 * lines, a custom-effect line and a duration, in that order. For the Aura effect it hands off to
 * BacteriaAuraDetails. That class writes the aura's radius and recipients, then appends the
 * description of the nested bacteria it adds, using DetailUtilities.
 */
using SongsOfConquest.Common.Details;
using System.Collections.Generic;
using SongsOfConquest.Server.Bacterias.Utilities;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Utilities;

namespace SongsOfConquest.Server.Bacterias
{
	public class BacteriaAuraDetails : IDetails
	{
		public BacteriaAuraSettings AuraSettings;
		public IDetails BacteriaToAddDetails;

		public DetailsFrame Frame
		{
			get { return DetailsFrame.Round; }
		}

		public bool IsSecondary { get; set; }

		public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
		{
			drawer.AddText(GetAuraDescription(loc), horizontalAlignment: HorizontalAlignment.Center);
		}

		public string GetAuraDescription(ILocalizationHandler loc)
		{
			// The recipients enum name becomes the last segment of the key, and it is localized
			// first so the translated phrase can be placed inside the aura sentence.
			string key = ("Bacterias/Recipients/Aura/" + AuraSettings.Recipients.ToString()).Localize(loc);
			// HexRadius is passed twice: once as the count that picks the plural form, and once as
			// a format argument next to the recipients phrase. The nested bacteria description
			// follows after a single space.
			return "Bacterias/AuraBacteria/Description".LocalizePlural(AuraSettings.HexRadius, loc, key, AuraSettings.HexRadius) + " " + DetailUtilities.GetBacteriaDescription(BacteriaToAddDetails, loc);
		}
	}

	public class BacteriaDetails : IDetails
	{
		public BacteriaTypes Type;
		public string NameKey;
		public string DescriptionKey;
		public BacteriaDuration Duration;
		public List<BacteriaModifierData> Modifiers = new List<BacteriaModifierData>();
		/// <summary>
		/// This flag alone decides whether modifiers are drawn or listed. A non-empty Modifiers
		/// list produces nothing while the flag is false.
		/// </summary>
		public bool HasModifiers;
		public BacteriaCasterInformation CasterInformation;
		public GenericBacteriaCustomEffectData CustomEffectData;
		public BacteriaAuraDetails AuraDetails;
		public IFactionLookup FactionLookup;

		public DetailsFrame Frame
		{
			get { return DetailsFrame.Round; }
		}

		public bool IsSecondary { get; set; }

		public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
		{
			// The name line appears only when NameKey is set. If the key is missing from the
			// localization, the Type enum name is shown instead.
			if (!string.IsNullOrEmpty(NameKey))
			{
				var name = Type.ToString();
				if (loc.HasKey(NameKey))
				{
					name = loc.GetText(NameKey);
				}

				drawer.AddText(name);
			}

			// Unlike the name, a missing description key has no fallback and the line is simply
			// skipped.
			if (!string.IsNullOrEmpty(DescriptionKey) && loc.HasKey(DescriptionKey))
			{
				drawer.AddText(loc.GetText(DescriptionKey));
			}

			DrawModifiers(drawer, loc);
			DrawCustomEffects(drawer, loc);
			DrawDuration(drawer, loc);
		}

		public void DrawDuration(IDetailsDrawer drawer, ILocalizationHandler loc)
		{
			drawer.AddText(GetDurationString(loc)).FontColor = FontColor.Body;
		}

		public string GetDurationString(ILocalizationHandler loc){
			var durationString = Duration.GetLocalizedDuration(loc);
			// When the duration has no text, null is returned instead of a formatted "Duration"
			// line.
			return string.IsNullOrEmpty(durationString) ? null : "Bacterias/Tooltip/Duration".Localize(loc, durationString);
		}

		public void DrawCustomEffects(IDetailsDrawer drawer, ILocalizationHandler loc)
		{
			// None draws nothing, so GetCustomEffectString's empty result never reaches the drawer
			// from here.
			if (CustomEffectData.CustomEffect == GenericBacteriaCustomEffect.None)
			{
				return;
			}
			
			drawer.AddText(GetCustomEffectString(loc)).FontColor = FontColor.Body;
		}

		public void DrawModifiers(IDetailsDrawer drawer, ILocalizationHandler loc)
		{
			if (!HasModifiers)
			{
				return;
			}
			
			drawer.AddText(GetModifiersString(loc)).FontColor = FontColor.Body;
		}

		public string GetCustomEffectString(ILocalizationHandler loc)
		{
			var customEffect = string.Empty;
			
			if (CustomEffectData.CustomEffect == GenericBacteriaCustomEffect.None)
			{
				return customEffect;
			}

			switch (CustomEffectData.CustomEffect)
			{
				case GenericBacteriaCustomEffect.Damage:
				case GenericBacteriaCustomEffect.KillAmount:
				case GenericBacteriaCustomEffect.TargetAdjacent:
				case GenericBacteriaCustomEffect.Push:
					// These effects share a key pattern built from the enum name, with
					// CustomEffectValue as the single format argument.
					customEffect = loc.GetText($"Bacterias/Details/CustomEffect/{CustomEffectData.CustomEffect}", CustomEffectData.CustomEffectValue);
					break;
				case GenericBacteriaCustomEffect.ChainFromTarget:
					// The secondary value is passed as the first format argument, ahead of the
					// primary value.
					customEffect = loc.GetText($"Bacterias/Details/CustomEffect/{CustomEffectData.CustomEffect}", CustomEffectData.SecondaryCustomEffectValue, CustomEffectData.CustomEffectValue);
					break;
				case GenericBacteriaCustomEffect.Aura:
					// Aura text comes entirely from AuraDetails, so AuraDetails must be set for
					// bacteria with this effect.
					customEffect = AuraDetails.GetAuraDescription(loc);
					break;
				case GenericBacteriaCustomEffect.GenerateEssence:
					// GenerateEssence reuses a unit ability description instead of a bacteria
					// custom-effect key, and it takes no values.
					customEffect = loc.GetText("Units/Abilities/ChargeEssence/Description");
					break;
				default:
					// Any other effect looks up its key by enum name with no format arguments.
					customEffect = loc.GetText($"Bacterias/Details/CustomEffect/{CustomEffectData.CustomEffect}");
					break;
			}

			return customEffect;
		}

		public string GetModifiersString(ILocalizationHandler loc)
		{
			var modifiers = string.Empty;
			if (!HasModifiers)
			{
				return modifiers;
			}
			
			// Every tooltip is followed by a newline, so the result ends with one. For example,
			// two modifiers give "A\nB\n".
			for (int i = 0; i < Modifiers.Count; i++)
			{
					modifiers += Modifiers[i].GetTooltip(loc, FactionLookup).Text + "\n";
			}

			return modifiers;
		}
	}
}
