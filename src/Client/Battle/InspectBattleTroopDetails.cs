/*
 * Builds the content of a modal troop inspection panel by passing the drawer and localization to
 * the inspected troop's details in a fixed order: icon, name, stats, traits and abilities, then
 * modifier traces. When the inspected view belongs to the current local player and the input pad
 * is the active input mode, it then adds a hint saying whether the troop can be attacked. Callers
 * set the public fields before drawing.
 */
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.InputManagement;

namespace SongsOfConquest.Client.Battle
{
    public class InspectBattleTroopDetails : IDetails
    {
        public BattleTroopDetails InspectedTroopDetails;
        public bool CanAttack;
        public bool IsCurrentLocal;
        
        public DetailsFrame Frame => DetailsFrame.ModalWithExit;
        public bool IsSecondary { get; set; }

        public void SetUseSidePanels(bool useSidePanels)
        {
            // Passed straight through to the inspected details, so it must be assigned before this
            // is called.
            InspectedTroopDetails.UseSidePanels = useSidePanels;
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            InspectedTroopDetails.DrawTopIcon(drawer);
            InspectedTroopDetails.DrawName(drawer, loc);
            InspectedTroopDetails.DrawStats(drawer, loc);
            InspectedTroopDetails.DrawTraitsAndAbilities(drawer, loc);
            InspectedTroopDetails.DrawModifierTraces(drawer, loc);

            // The attack hint is only shown for the current local player; other views stop after
            // the troop details.
            if (IsCurrentLocal)
            {
                // The static input manager can be null, in which case no hint is drawn.
                var inputManager = InputManagerStaticAccessUnsafe.Current;
                if (inputManager != null && inputManager.CurrentInputMode == InputMode.Inputpad)
                {
                    if (CanAttack)
                    {
                        // With CanAttack true, the hint pairs the attack text with the right-click
                        // or cursor-confirm input icon; otherwise a cannot-attack label is shown
                        // with no input icon.
                        drawer.AddLabelWithImage(loc.GetText("Battle/InspectTroop/AttackPreview/ClickToAttack"), InputType.RightMouseClickOrCursorConfirm);
                    }
                    else
                    {
                        drawer.AddLabelWithImage(loc.GetText("Battle/InspectTroop/AttackPreview/CantAttack"), InputType.NoInput);
                    }
                }
            }
        }
    }
}
