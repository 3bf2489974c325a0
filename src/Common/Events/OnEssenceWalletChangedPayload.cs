/*
 * Plain data holder with one public commander id field and no behavior.
 */
namespace SongsOfConquest.Common.Events
{
    public class OnEssenceWalletChangedPayload
    {
        public int CommanderId;
    }
}
