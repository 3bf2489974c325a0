namespace SongsOfConquest.Common.Ai.Battle
{
    /// <summary>
    /// Icons of battle options; each value is the matching AI debugger icon code.
    /// </summary>
    public enum IconType : byte
    {
        Arrow = AiDebuggerIcon.rangedAttack,
        Soldier = AiDebuggerIcon.strategic,
    }
}
