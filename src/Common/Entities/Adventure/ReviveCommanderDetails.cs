/*
 * Fills the large tooltip for reviving a fallen commander. It shows a header with the commander's
 * name, level and core stats, then artifacts, skills and essence tags. The revival cost follows,
 * then either a failure reason or a click prompt, and finally the attached bacterias. All data
 * comes from the public fields, which must be set and non-null before Draw.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Levels;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ReviveCommanderDetails : IDetails
    {
        public CommanderDetails CommanderDetails;
        public ICommanderStats CurrentStats;
        public IList<BacteriaReference> Bacterias;
        public IList<SkillReference> Skills;

        public List<ArtifactDetails> Artifacts;
        public int Id;
        public ValidationResult CanReviveValidation;
        public CostDetails ReviveCost;

        public DetailsFrame Frame => DetailsFrame.Large;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            var commanderName = loc.GetText(CommanderDetails.Description.NameKey);
            drawer.AddHeaderDivider(loc.GetText("Adventure/ReviveWielder/ReviveHeader", commanderName), string.Empty,
                Color.clear, FontType.Header, FontType.Medium,
                HorizontalAlignment.Center, VerticalAlignment.Center);
            drawer.AddImageDivider();

            // Level is derived from total experience through CommanderLevelUtility, so the shown
            // level follows CurrentStats.Experience.
            drawer.AddTextWithBackground("Commanders/Tooltip/Level".Localize(loc),
                CommanderLevelUtility.GetLevelFromExperience(CurrentStats.Experience).ToString());
            drawer.AddTextWithBackground("Commanders/Tooltip/Offense".Localize(loc),
                CurrentStats.Offense.GetValue().ToString());
            drawer.AddTextWithBackground("Commanders/Tooltip/Defense".Localize(loc),
                CurrentStats.Defense.GetValue().ToString());
            drawer.AddTextWithBackground("Commanders/Tooltip/Movement".Localize(loc),
                $"{CurrentStats.Movement.GetValue()}");
            drawer.AddImageDivider();
            
            // A single divider is drawn after the last artifact. With an empty list no divider
            // appears here.
            for (int index = 0; index < Artifacts.Count; index++)
            {
                var artifactDetails = Artifacts[index];
                artifactDetails.DrawNameEntry(drawer, loc);
                if (index == Artifacts.Count - 1)
                {
                    drawer.AddImageDivider();
                }
            }

            if (Skills.Count > 0)
            {
                // Each skill name is localized with its level as the format argument, and the
                // resulting array is passed to FormatArrayValues.
                drawer.AddTextWithHeader("Commanders/Tooltip/Skills".Localize(loc),
                    TooltipDescription.FormatArrayValues(
                        Skills.Select(x => x.GetLocalizationNameKey().Localize(loc, x.Level)).ToArray()));
            }

            // Essences arrive as type-and-amount pairs, and the type name selects the key
            // Units/Types/ plus that name.
            var essences = CurrentStats.Essences.GetAllEssences();

            if (essences.Count > 0)
            {
                drawer.AddTextWithHeader("Units/Tooltip/Tags".Localize(loc),
                    TooltipDescription.FormatArrayValues(
                        essences.Select(x =>
                        {
                            var essenceKey = "Units/Types/" + x.Item1.ToString();
                            var amount = x.Item2;
                            // An amount of 0 or 1 uses the plain key. Larger amounts use the key
                            // with a Multiple suffix and pass the amount, so three of a type looks
                            // up the Multiple key with 3.
                            if (amount <= 1)
                            {
                                return essenceKey.Localize(loc);
                            }

                            return (essenceKey + "Multiple").Localize(loc, amount);
                        }).ToArray()));
            }

            ReviveCost.Draw(drawer, loc);

            // Error codes not listed in the switch leave costMessage empty, so the label is drawn
            // with an empty string and no input.
            if (!CanReviveValidation.success)
            {
                var costMessage = string.Empty;

                switch (CanReviveValidation.errorCode)
                {
                    case ErrorCode.RevivalSpawnPointsTooClose:
                        costMessage = loc.GetText("Adventure/ReviveWielder/NoAvailableSpawnPoints");
                        break;
                    case ErrorCode.CommanderCapExceeded:
                        costMessage = loc.GetText("Common/Resource/MaxCommanderCapReached");
                        break;
                    case ErrorCode.ResourcesInsufficient:
                        costMessage = loc.GetText("Common/Resource/CostCantAfford");
                        break;
                    // Both timing error codes share one message.
                    case ErrorCode.ActionTooSoon:
                    case ErrorCode.MapActionTooSoon:
                        costMessage = loc.GetText("Adventure/ReviveWielder/TooSoon");
                        break;
                }

                drawer.AddLabelWithImage(costMessage, InputType.NoInput);
            }
            else
            {
                drawer.AddLabelWithImage(loc.GetText("Adventure/ReviveWielder/ClickToRevive"), InputType.LeftMouseClickOrConfirm);
            }

            // Bacterias are drawn last, after the prompt, and are given Id along with the list.
            DetailUtilities.DrawBacterias(drawer, loc, Bacterias, Id);
        }
    }
}
