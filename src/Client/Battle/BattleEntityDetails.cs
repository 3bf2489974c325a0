/*
 * Holds a battle entity's remaining and maximum health and draws them as one localized line in the
 * primary details frame.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    public class BattleEntityDetails : IDetails
    {
        public DetailsFrame Frame => DetailsFrame.Primary;

        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // HealthLeft and HealthMax are passed to the localized text in that order, so the
            // text's placeholders must follow the same order.
            drawer.AddText(loc.GetText("Battle/InspectBattleEntity/Health", HealthLeft, HealthMax));
        }

        public int HealthLeft;
        public int HealthMax;
    }
}
