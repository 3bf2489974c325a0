using SongsOfConquest.Common.Ai;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// Icon codes for AI options, given as the matching AI debugger icon codes so an option's icon
    /// shows in the AI debugger.
    /// </summary>
    public static class IconResource
    {
        public const byte Sword = AiDebuggerIcon.meleeAttack;
        public const byte House = AiDebuggerIcon.build;
    }
}
