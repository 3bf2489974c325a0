/*
 * Plain data holder with one public team id field and no behavior.
 */
namespace SongsOfConquest.Common.Events
{
    public class OnAiModeChangedPayload
    {
        public int TeamId;
    }
}
