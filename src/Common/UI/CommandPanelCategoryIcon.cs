using SongsOfConquest.Common.Ai;

namespace SongsOfConquest.Common.UI
{
    /// <summary>
    /// Categories of the command panel, used as icons of AI options; each value is the matching
    /// AI debugger icon code.
    /// </summary>
    public enum CommandPanelCategoryIcon : byte
    {
        Research = AiDebuggerIcon.research,
        CommanderRecruit = AiDebuggerIcon.wielderRecruit,
    }
}
