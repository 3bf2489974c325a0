/*
 * Plain data holder with one client id field and no methods.
 */
namespace SongsOfConquest.Common.Events
{
    public class OnHostMigratedPayload
    {
        public int NewHostClientId;
    }
}
