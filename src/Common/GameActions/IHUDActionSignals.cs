/*
 * Hub of HUD events held as settable delegate properties. A HUD element and its listeners share
 * one object: listeners attach handlers and the raiser invokes them. Most handlers take no
 * argument, and the rest carry a bool, an int, a map entity, a string or a payload.
 */
using System;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Common.GameActions
{
    public interface IHUDActionSignals
    {
        /// <summary>
        /// Each member is a property with a setter, so assigning with = replaces every attached
        /// handler while += adds one, and invoking one that holds null throws
        /// NullReferenceException.
        /// </summary>
        Action OnManageDefence { get; set; }
        Action<IMapEntity> OnToggleRazeOccupy { get; set; }
        Action OnCloseHUDExtension { get; set; }
        Action OnDisbandArmy { get; set; }
        Action OnOpenMarketplace { get; set; }
        Action<int> OnOpenResearchMenu { get; set; }
        Action OnMoveToDestination { get; set; }
        Action OnCenterSelection { get; set; }
        Action OnActionPressed { get; set; }
        Action OnNonAggressionPing { get; set; }
        Action OnTogglePurchaseWielder { get; set; }
        Action<bool> OnToggleInventory { get; set; }
        Action<bool> OnToggleSpellbook { get; set; }
        Action<bool> OnTownListHUDGamepadSelectionActive { get; set; }
        Action<bool> OnKingdomInfoHUDGamepadSelectionActive { get; set; }
        Action OnNotificationEntrySelected { get; set; }
        Action<int, bool> OnHoverTown { get; set; }
        Action<int, bool> OnHoverWielder { get; set; }
        Action<TradeInitiatedPayload> OnTradeInitiated { get; set; }
        Action TryToggleEndTurn { get; set; }
        Action<bool> TrySetEndTurnReady { get; set; }
        Action<string, int> ShowCommanderNotification { get; set; }
        Action OnHideHud { get; set; }
        Action OnShowHud { get; set; }
        Action OnTeamQueueGotCancel { get; set; }
    }
}
