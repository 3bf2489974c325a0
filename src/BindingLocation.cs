/*
 * Tags where a binding belongs: common, server or client, with Unknown as zero.
 */
namespace SongsOfConquest
{
    public enum BindingLocation
    {
        Unknown = 0,
        Common,
        Server,
        Client
    }
}
