/*
 * Builds the tooltip text that explains a bacteria's level scaling and draws it as one compact,
 * left-aligned text block. GetDescription gives text only for the LevelInterval scaling type. It
 * picks a localization key by scaling effect and passes the interval as an argument, plus the
 * added value or the joined modifier tooltips where that effect uses them.
 */
using System.Linq;
using System.Text;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common.Details {
    public class BacteriaScalingDetails : IDetails {
        public BacteriaScaling ScalingData;
        public IFactionLookup FactionLookup;

        public DetailsFrame Frame => DetailsFrame.Compact;
        public bool IsSecondary { get; set; }
        
        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc) {
            var text = GetDescription(loc);
            drawer.AddText(text, FontType.NormalText, SongsOfConquest.Common.Details.HorizontalAlignment.Left, SongsOfConquest.Common.Details.VerticalAlignment.Top, FontColor.DarkBrown);
        }
        
        public string GetDescription(ILocalizationHandler loc) {
            if (ScalingData.ScalingType == BacteriaScalingType.None) {
                // With no scaling the description is an empty string, and Draw still adds that
                // empty text.
                return string.Empty;
            }
            
            var text = string.Empty;
            if (ScalingData.ScalingType == BacteriaScalingType.LevelInterval) {
                text = GetLevelIntervalText(loc);
            }

            return text;
        }

        private string GetLevelIntervalText(ILocalizationHandler loc) {
            switch (ScalingData.ScalingEffect) {
                case BacteriaScalingEffect.AddModifiers:
                    return loc.GetText("Bacterias/ScalingDetails/LevelIntervalFormat/AddModifiers", ScalingData.LevelInterval, GetLocalizedModifiers(loc));
                case BacteriaScalingEffect.MultiplyWithLevel:
                case BacteriaScalingEffect.DoubleByInterval:
                    // The key is built from the enum names of the effect and the target, so
                    // renaming either enum member changes the key that is looked up.
                    return loc.GetText($"Bacterias/ScalingDetails/LevelIntervalFormat/{ScalingData.ScalingEffect}/{ScalingData.CustomEffectTarget}", ScalingData.LevelInterval);
                case BacteriaScalingEffect.AddToCustomValue:
                    return loc.GetText($"Bacterias/ScalingDetails/LevelIntervalFormat/{ScalingData.ScalingEffect}/{ScalingData.CustomEffectTarget}",
                        ScalingData.LevelInterval, ScalingData.AddToCustomValue);
                default:
                    // Any other effect gives an empty description.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Joins each modifier's tooltip text with a comma and a space, with no separator after the
        /// last one; an empty modifier list gives an empty string.
        /// </summary>
        private string GetLocalizedModifiers(ILocalizationHandler loc) {
            var builder = new StringBuilder();
            for (int i = 0; i < ScalingData.ModifierData.Count; i++) {
                builder.Append(ScalingData.ModifierData[i].GetTooltip(loc, FactionLookup).Text);
                if (i != ScalingData.ModifierData.Count - 1) {
                    builder.Append(", ");
                }
            }

            return builder.ToString();
        }
    }
}
