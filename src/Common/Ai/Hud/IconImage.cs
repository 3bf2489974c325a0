namespace SongsOfConquest.Common.Ai.Hud
{
    /// <summary>
    /// HUD images used as icons of AI options; each value is the matching AI debugger icon code.
    /// </summary>
    public enum IconImage : byte
    {
        BuildingTab = AiDebuggerIcon.build,
    }
}
