/*
 * Maps threat levels to display colours: GetColor folds the nine named levels into four colour
 * bands, each with a plain and a lit shade, and MostDangerous names the top level.
 */
using UnityEngine;
using SongsOfConquest.Common.Utilities;

namespace SongsOfConquest.Common
{
    public static class ThreatLevelExtensions
    {
        public static ThreatLevel MostDangerous => ThreatLevel.Futile; 
        
        public static Color GetColor(this ThreatLevel threatLevel, bool lit = false)
        {
            // White is the result for any value the switch does not list, such as an out-of-range
            // cast.
            var returnColor = Color.white;
            
            switch (threatLevel)
            {
                case ThreatLevel.Insignificant:
                case ThreatLevel.Simple:
                    // lit picks the Lit shade of the band; for example, Simple with lit true gives
                    // GreenLit.
                    returnColor = lit ? ColorUtilities.ThreatLevelColors.GreenLit : ColorUtilities.ThreatLevelColors.Green;
                    break;
                case ThreatLevel.Fair:
                case ThreatLevel.Risky:
                    returnColor = lit ? ColorUtilities.ThreatLevelColors.YellowLit : ColorUtilities.ThreatLevelColors.Yellow;
                    break;
                case ThreatLevel.Worthy:
                case ThreatLevel.Challenging:
                case ThreatLevel.Overwhelming:
                    returnColor = lit ? ColorUtilities.ThreatLevelColors.OrangeLit : ColorUtilities.ThreatLevelColors.Orange;
                    break;
                case ThreatLevel.Deadly:
                case ThreatLevel.Futile:
                    returnColor = lit ? ColorUtilities.ThreatLevelColors.RedLit : ColorUtilities.ThreatLevelColors.Red;
                    break;
            }

            return returnColor;
        }
    }
}
