/*
 * Holds a spell's name and its per-tier details. It produces localized text for a chosen tier and
 * draws a header followed by the description and duration of CurrentTier.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Spells;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SongsOfConquest.Common.Details
{
    public class SpellDetails : IDetails
    {
        public DescriptionDetails Description;
        public List<SpellTierDetails> Tiers = new List<SpellTierDetails>();
        public int CurrentTier;
        public List<SkillReference> AvailableSkills = new List<SkillReference>();

        public DetailsFrame Frame => DetailsFrame.Details;

        public bool IsSecondary { get; set; }

        public string GetLocalizedTierDescription(int tier, ILocalizationHandler loc)
        {
            // Single requires exactly one tier with this number; a missing or duplicated tier
            // throws.
            var description =
                Tiers.Single(x => x.Tier == tier).GetLocalizedDescription(loc).Split('\n');

            var stringBuilder = new StringBuilder();

            // Drops lines that are empty or whitespace-only and ends every kept line with a
            // newline, so the result always ends in '\n' unless it is empty.
            foreach (var s in description)
            {
                if (string.IsNullOrEmpty(s.Trim())) continue;


                stringBuilder.Append(s);
                stringBuilder.Append('\n');
            }

            return stringBuilder.ToString();
        }

        public string GetLocalizedTierDurationDescription(int tier, ILocalizationHandler loc)
        {
            return
                Tiers.Single(x => x.Tier == tier).GetLocalizedDuration(loc).Replace("\n","");
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddFrameTopCircle(null);
            drawer.AddSpellHeader(loc.GetPluralTextGeneric(Description.NameKey, Description.Amount), string.Empty);

            // CurrentTier must match exactly one entry in Tiers, both here and in the next line.
            Tiers.Single(x => x.Tier == CurrentTier).Draw(drawer, loc);
            Tiers.Single(x => x.Tier == CurrentTier).DrawDuration(drawer, loc);
        }
    }
}
