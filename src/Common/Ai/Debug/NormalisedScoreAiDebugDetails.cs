/*
 * Fills a medium details panel with debugging data for one AI option whose score is shown as a
 * percentage. Each consideration appears in ordinal order of its debug name, with its base score,
 * its compensated score in parentheses, its rank and its multiplier. Indifferent considerations
 * are listed only while the left Alt key is held when the panel is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using UnityEngine.InputSystem;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class NormalisedScoreAiDebugDetails : IDetails
    {
        private string _name;
        private IAiOption<IDecisionInput> _option;
        
        public DetailsFrame Frame => DetailsFrame.Medium;
        public bool IsSecondary { get; set; }

        public NormalisedScoreAiDebugDetails(string name, IAiOption<IDecisionInput> option)
        {
            _name = name;
            _option = option;
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddText(_name, FontType.Header, HorizontalAlignment.Center, VerticalAlignment.Middle, FontColor.Default);
            drawer.AddImageDivider();
            // The P format shows the score as a percentage, so 0.25 appears as about "25.00 %"
            // depending on culture.
            drawer.AddEntry(null, "Score", $"{_option.Score:P}");
            drawer.AddEntry(null, "Rank", _option.Rank.ToString());

            DrawConsiderations(_option, drawer, loc);
        }
        
        public static void DrawConsiderations(IAiOption<IDecisionInput> option, IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // An option with no considerations returns here, so neither the divider nor the
            // headers are drawn.
            if (option.Considerations.Count == 0)
            {
                return;
            }
            drawer.AddImageDivider();
            drawer.AddText("Considerations: ", FontType.Header, HorizontalAlignment.Center, VerticalAlignment.Middle, FontColor.Default);
            drawer.AddText("Compensated score within parentheses", FontType.Tiny, HorizontalAlignment.Center, VerticalAlignment.Middle, FontColor.Default);

            // Read once per draw, so the list updates on the next redraw after Alt is pressed or
            // released.
            bool showIndifferent = Keyboard.current.leftAltKey.isPressed;
            
            // Sorts a copy, so the option's own list keeps its order.
            var sorted = new List<IAiConsideration>(option.Considerations);
            sorted.Sort((a, b) => string.Compare(a.DebugName, b.DebugName, StringComparison.Ordinal));

            foreach (var consideration in sorted)
            {
                string scoreDesc;
                if (consideration.IsIndifferent)
                {
                    if(!showIndifferent)
                        continue;
                    scoreDesc = $"Indifferent";
                }
                else
                {
                    // Compensate is passed the number of considerations that are not indifferent.
                    // For example, with five considerations of which two are indifferent, each
                    // score is compensated with 3. This count is worked out again for each
                    // consideration.
                    scoreDesc = $"Score: {consideration.BaseScore} ({((AiUtilityScore)consideration.BaseScore).Compensate(sorted.Count(c => !c.IsIndifferent))}) Rank: {consideration.SuggestedRank}";
                    scoreDesc += $"\nMultiplier: {consideration.Multiplier}";
                }

                drawer.AddTextWithHeader(consideration.DebugName, scoreDesc);
            }
        }
    }
}
