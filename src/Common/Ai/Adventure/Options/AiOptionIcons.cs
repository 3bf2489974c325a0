namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    /// <summary>
    /// Icons of commander options; each value is the matching AI debugger icon code.
    /// </summary>
    public enum AiOptionIcons : byte
    {
        Move = AiDebuggerIcon.movement,
        Repair = AiDebuggerIcon.interact,
        Collect = AiDebuggerIcon.wielderGather,
    }
}
