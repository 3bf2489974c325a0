/*
 * Draws the tooltip for a commander in a co-op partnership: a header with name and level in team
 * colour, a co-op line, then skills, troops and equipped artifacts. A section is skipped when its
 * list is empty. Draw replaces the Skills field with a list sorted by level, so later reads see
 * that order. DrawCommanderTroops accepts a null list, while Skills and Artifacts must be non-null
 * because Count is read directly.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public class AdventurePartnershipCommanderDetails : IDetails
    {
        public DetailsFrame Frame => DetailsFrame.SlimTimerAndMessage;
        public bool IsSecondary { get; set; }

        public string NameKey;
        public IList<SkillReference> Skills;
        public List<TroopDetails> Troops;
        public List<ArtifactDetails> Artifacts;
        public int Level;
        public Color TeamColor;

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // The level is formatted into the localized subheader next to the commander name.
            drawer.AddHeaderDivider(loc.GetText(NameKey), loc.GetText("Adventure/CommanderLevelUp/LevelDescription", Level), TeamColor);
            drawer.AddText($"<coop>{loc.GetText("Adventure/CoopMenu/Header")}");
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.L);

            if (Skills.Count > 0)
            {
                // OrderByDescending is stable, so skills of equal level keep their previous order.
                // ToList stores a new list in the field.
                Skills = Skills.OrderByDescending(x => x.Level).ToList();
                drawer.AddTextLeftRight(loc.GetText("Commanders/Tooltip/Skills"), loc.GetText("Common/Stats/Level/Header"));
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.M);

                for (int skillIndex = 0; skillIndex < Skills.Count; skillIndex++)
                {
                    // The last argument is true on odd rows: index 0 gives false and index 1 gives
                    // true, which alternates the rows.
                    drawer.AddEntry(null,
                        loc.GetText(Skills[skillIndex].GetLocalizationNameKey()),
                        Skills[skillIndex].Level.ToString(),
                        skillIndex % 2 != 0);
                }

                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.L);
            }

            DrawCommanderTroops(drawer, loc, Troops);

            if (Artifacts.Count > 0)
            {
                drawer.AddTextLeftRight(loc.GetText("Common/CommanderInventory/Equipment"), string.Empty);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.M);

                foreach (ArtifactDetails artifactDetails in Artifacts)
                {
                    // Each artifact name is tinted by its power-level colour, and the right column
                    // stays empty.
                    drawer.AddEntry(artifactDetails.Icon, loc.GetText(artifactDetails.NameKey).Color(artifactDetails.PowerLevelColor), string.Empty);
                }

                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.L);
            }
        }

        public static void DrawCommanderTroops(IDetailsDrawer drawer, ILocalizationHandler loc, List<TroopDetails> troopsDetailsList)
        {
            // A null or empty list adds nothing, not even the section header.
            if (troopsDetailsList != null && troopsDetailsList.Count > 0)
            {
                drawer.AddTextLeftRight(loc.GetText("Commanders/Tooltip/Troops"), string.Empty);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.M);

                for (int i = 0; i < troopsDetailsList.Count; i++)
                {
                    TroopDetails current = troopsDetailsList[i];
                    // Every troop row uses the drawer's generic troop icon. The name is pluralised
                    // and the right column shows the amount in white.
                    drawer.AddEntry(drawer.GetTroopIcon(),
                        loc.GetPluralTextGeneric(current.Description.NameKey, current.Description.Amount),
                        current.Description.Amount.ToString().White(),
                        i % 2 != 0);
                }

                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.L);
            }
        }
    }
}
