/*
 * A shared set of settable delegates that lets HUD actions and other callers raise UI events
 * without referencing the code that handles them. A handler is attached by assigning a property,
 * and callers such as ClientHUDGameAction.Execute invoke it through SafeInvoke. Each property
 * starts null until it is assigned. Because these are plain properties, assigning one replaces any
 * earlier handler unless the assigner combines delegates with +=.
 */
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Common.Entities;
using System;

namespace SongsOfConquest.Common.GameActions
{
    public class HUDActionSignals : IHUDActionSignals
    {
        public Action<int, bool> OnHoverTown { get; set; }
        public Action<int, bool> OnHoverWielder { get; set; }
        public Action<bool> OnToggleInventory { get; set; }
        public Action<bool> OnToggleSpellbook { get; set; }
        public Action<bool> OnTownListHUDGamepadSelectionActive { get; set; }
        public Action<bool> OnKingdomInfoHUDGamepadSelectionActive { get; set; }
        public Action OnNotificationEntrySelected { get; set; }
        public Action OnLevelUpClicked { get; set; }
        public Action OnCenterSelection { get; set; }
        public Action OnManageDefence { get; set; }
        /// <summary>
        /// ClientHUDGameAction passes the currently selected map entity here for ChangeSiegeMode.
        /// </summary>
        public Action<IMapEntity> OnToggleRazeOccupy { get; set; }
        public Action OnCloseHUDExtension { get; set; }
        public Action OnDisbandArmy { get; set; }
        public Action OnOpenMarketplace { get; set; }
        public Action<int> OnOpenResearchMenu { get; set; }
        public Action OnMoveToDestination { get; set; }
        public Action OnActionPressed { get; set; }
        public Action OnNonAggressionPing { get; set; }
        public Action OnTogglePurchaseWielder { get; set; }
        public Action<TradeInitiatedPayload> OnTradeInitiated { get; set; }

        // End turn visual state actions
        public Action TryToggleEndTurn { get; set; }
        /// <summary>
        /// Unlike TryToggleEndTurn, this carries the ready state to set explicitly.
        /// </summary>
        public Action<bool> TrySetEndTurnReady { get; set; }

        public Action<string, int> ShowCommanderNotification { get; set; }
        public Action OnHideHud { get; set; }
        public Action OnShowHud { get; set; }
        public Action OnTeamQueueGotCancel { get; set; }
    }
}
