/*
 * Fills a medium details panel with debugging data for one AI option. It shows the option's name,
 * its score to two decimals and its rank, followed by each consideration that is not indifferent,
 * sorted by debug name. DrawConsiderations is public and static, so it can draw the considerations
 * of any option without an instance.
 */
using System;
using System.Collections.Generic;
using Fennelia.UtilityAI;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class AdditiveScoreAiDebugDetails : IDetails
    {
        private string _name;
        private IAiOption<IDecisionInput> _option;

        public DetailsFrame Frame => DetailsFrame.Medium;
        public bool IsSecondary { get; set; }

        public AdditiveScoreAiDebugDetails(string name, IAiOption<IDecisionInput> option)
        {
            _name = name;
            _option = option;
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddText(_name, FontType.Header, HorizontalAlignment.Center, VerticalAlignment.Middle, FontColor.Default);

            drawer.AddImageDivider();
            // F2 rounds to two decimals, so a score of 0.456 appears as "0.46".
            drawer.AddEntry(null, "Score", $"{_option.Score:F2}");
            drawer.AddEntry(null, "Rank", _option.Rank.ToString());

            DrawConsiderations(_option, drawer, loc);
        }

        public static void DrawConsiderations(IAiOption<IDecisionInput> option, IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // An option with no considerations returns here, so neither the divider nor the header
            // is drawn.
            if (option.Considerations.Count == 0)
            {
                return;
            }

            drawer.AddImageDivider();
            drawer.AddText("Considerations: ", FontType.Header, HorizontalAlignment.Center, VerticalAlignment.Middle, FontColor.Default);

            // Sorts a copy, so the option's own list keeps its order.
            var sorted = new List<IAiConsideration>(option.Considerations);
            // Ordinal comparison gives the same order on every culture; for example, names
            // starting with "B" come before those starting with "a".
            sorted.Sort((a, b) => string.Compare(a.DebugName, b.DebugName, StringComparison.Ordinal));

            foreach (var consideration in sorted)
            {
                // Indifferent considerations are always left out here.
                if (consideration.IsIndifferent)
                {
                    //No details on indifferent considerations for now
                    continue;
                }

                string scoreDesc = $"Score: {consideration.BaseScore:F2} Rank: {consideration.SuggestedRank}";
                scoreDesc += $"\nMultiplier: {consideration.Multiplier}";

                drawer.AddTextWithHeader(consideration.DebugName, scoreDesc);
            }
        }
    }
}
