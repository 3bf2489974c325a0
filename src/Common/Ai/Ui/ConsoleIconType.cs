namespace SongsOfConquest.Common.Ai.Ui
{
    /// <summary>
    /// Icons of the AI console; each value is the matching AI debugger icon code.
    /// </summary>
    public enum ConsoleIconType : byte
    {
        SellBuilding = AiDebuggerIcon.build,
    }
}
