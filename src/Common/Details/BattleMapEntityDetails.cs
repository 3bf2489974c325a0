/*
 * Holds the details of a battle map entity. Draw shows only its description, while
 * GetFullDescriptionText turns the attached bacteria details into text separately.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Details {
    public class BattleMapEntityDetails : IDetails {
        public DetailsFrame Frame => DetailsFrame.FrameTopHex;
        public bool IsSecondary { get; set; }

        public DescriptionDetails Description;
        public List<IDetails> Bacterias = new List<IDetails>();
        public List<SerializableBacteriaDef> BacteriaDefinitions = new List<SerializableBacteriaDef>();
        public IMapEntityBlueprint Blueprint;
        
        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc) {
            Description.Draw(drawer, loc);
        }

        public string GetFullDescriptionText(ILocalizationHandler loc) {
            // A null or empty Bacterias list yields an empty string without calling into
            // DetailUtilities.
            if (Bacterias == null || Bacterias.Count == 0) {
                return string.Empty;
            }

            return DetailUtilities.GetBacteriaDescriptions(Bacterias, loc, false);
        }
    }
}
