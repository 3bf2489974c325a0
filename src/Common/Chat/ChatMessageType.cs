/*
 * Lists chat audiences: everyone, value 0 and so the default, or allies only.
 */
namespace SongsOfConquest.Common.Chat
{
    public enum ChatMessageType
    {
        All = 0,
        Allies = 1
    }
}
