using SongsOfConquest.Client.InputManagement;

/// <summary>
/// The input actions of the game, grouped by action map. It lives in the global namespace,
/// where every user (some name it as global::InputActions) finds it.
/// </summary>
public static class InputActions
{
    /// <summary>
    /// InputManager finds every public ActionReference field of the public classes nested here by
    /// reflection, and reads each one every frame. A new field is pollable without any
    /// registration.
    /// </summary>
    public static class UI
    {
        /// <summary>
        /// Names come from nameof, so renaming a class or a field renames the map or action it
        /// looks up. The input asset's names must match.
        /// </summary>
        public static readonly ActionReference Confirm = new ActionReference(nameof(UI), nameof(Confirm));
        public static readonly ActionReference Cancel = new ActionReference(nameof(UI), nameof(Cancel));
        public static readonly ActionReference ExitMenu = new ActionReference(nameof(UI), nameof(ExitMenu));
        public static readonly ActionReference SwitchTab = new ActionReference(nameof(UI), nameof(SwitchTab));
    }

    public static class Common
    {
        public static readonly ActionReference EndTurn = new ActionReference(nameof(Common), nameof(EndTurn));
    }

    public static class Camera
    {
        public static readonly ActionReference MoveCamera = new ActionReference(nameof(Camera), nameof(MoveCamera));
        public static readonly ActionReference Zoom = new ActionReference(nameof(Camera), nameof(Zoom));
        public static readonly ActionReference ResetZoom = new ActionReference(nameof(Camera), nameof(ResetZoom));
    }

    public static class Adventure
    {
        public static readonly ActionReference MoveToDestination = new ActionReference(nameof(Adventure), nameof(MoveToDestination));
        public static readonly ActionReference ToggleInfoMode = new ActionReference(nameof(Adventure), nameof(ToggleInfoMode));
        public static readonly ActionReference NextTown = new ActionReference(nameof(Adventure), nameof(NextTown));
        public static readonly ActionReference NextCommander = new ActionReference(nameof(Adventure), nameof(NextCommander));
        public static readonly ActionReference SelectBuildableBuildSite = new ActionReference(nameof(Adventure), nameof(SelectBuildableBuildSite));
        public static readonly ActionReference FocusSelected = new ActionReference(nameof(Adventure), nameof(FocusSelected));
    }

    public static class Battle
    {
        public static readonly ActionReference UseAbility = new ActionReference(nameof(Battle), nameof(UseAbility));
    }

    public static class Trailer
    {
        public static readonly ActionReference LockCamera = new ActionReference(nameof(Trailer), nameof(LockCamera));
    }

    public static class Gamepad
    {
        public static readonly ActionReference AdventureSouthButton = new ActionReference(nameof(Gamepad), nameof(AdventureSouthButton));
        public static readonly ActionReference AdventureWestButton = new ActionReference(nameof(Gamepad), nameof(AdventureWestButton));
        public static readonly ActionReference AdventureNorthButton = new ActionReference(nameof(Gamepad), nameof(AdventureNorthButton));
        public static readonly ActionReference AdventureEastButton = new ActionReference(nameof(Gamepad), nameof(AdventureEastButton));
        public static readonly ActionReference UIExtraButton1 = new ActionReference(nameof(Gamepad), nameof(UIExtraButton1));
        public static readonly ActionReference UIExtraButton2 = new ActionReference(nameof(Gamepad), nameof(UIExtraButton2));
        public static readonly ActionReference CursorConfirm = new ActionReference(nameof(Gamepad), nameof(CursorConfirm));
        public static readonly ActionReference WielderListOpenWielderSheet = new ActionReference(nameof(Gamepad), nameof(WielderListOpenWielderSheet));
        public static readonly ActionReference WielderListOpenSpellbook = new ActionReference(nameof(Gamepad), nameof(WielderListOpenSpellbook));
        public static readonly ActionReference WielderListMoveToDestination = new ActionReference(nameof(Gamepad), nameof(WielderListMoveToDestination));
        public static readonly ActionReference WielderListLevelUp = new ActionReference(nameof(Gamepad), nameof(WielderListLevelUp));
        public static readonly ActionReference DestroyArtifact = new ActionReference(nameof(Gamepad), nameof(DestroyArtifact));
        public static readonly ActionReference DebugTweakJoyconSpeed = new ActionReference(nameof(Gamepad), nameof(DebugTweakJoyconSpeed));
        public static readonly ActionReference BattleInspectTooltip = new ActionReference(nameof(Gamepad), nameof(BattleInspectTooltip));
    }
}
