/*
 * Contract for an executable HUD action and its supporting enums. An action shows an icon and may
 * require confirmation, described by two text keys. It reports whether it can run, optionally with
 * a GameActionReason, and builds details at a free or fixed position. It can also behave as a
 * toggle.
 */
using SongsOfConquest.Common.Details;
using UnityEngine;

namespace SongsOfConquest.Common.GameActions
{
    public interface IGameAction
    {
        Sprite Icon { get; }
        float IconScale { get; }
        bool RequiresConfirmation { get; }
        string RequiresConfirmationHeaderKey { get; }
        string RequiresConfirmationDescriptionKey { get; }
        Vector2 IconPivot { get; }

        void Execute();
        bool CanExecute();
        bool CanExecute(out GameActionReason reason);
        IDetails GetDetails();
        IDetails GetDetails(Vector2 fixedPosition);

        string ExecutionSoundKey { get; }
        int TeamColor { get; }
        int ActionHUDIndex { get; }
        GameActionHighlightEvent HighlightEvent { get; }
        bool IsToggleAction { get; }
        bool IsToggled { get; set; }
        HUDActionType ActionType { get; }
    }

    public enum GameActionHighlightEvent
    {
        None = 0,
        LevelUp = 1,
        GainedArtifact = 2,
        StoredCommander = 3,
        WielderDestination = 4
    }

    public enum GameActionReason
    {
        Success = 0,
        Fail = 1,
        CantAfford = 2,
        MissingResearch = 3,
        NotEnoughRoom = 4,
        Hidden = 5,
        DisabledByMap = 6
    }

    /// <summary>
    /// Values are explicit and not in declaration order: LevelUpMapEntity is 15 but is declared
    /// before Misc (13) and Empty (14), and no member is below 4.
    /// </summary>
    public enum HUDActionType
    {
        PurchaseTroopsToBuilding = 4,
        ChangeSiegeMode = 5,
        DisbandArmy = 6,
        OpenMarketplace = 7,
        MoveToDestination = 8,
        Woodcutter = 9,
        TogglePurchaseWielder = 10,
        OpenResearchMenu = 11,
        TownPortal = 12,
        LevelUpMapEntity = 15,
        Misc = 13,
        Empty = 14
    }
}
