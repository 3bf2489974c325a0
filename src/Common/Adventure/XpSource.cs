/*
 * Tags experience gains as Tutoring, or Other, which is the zero value.
 */
namespace SongsOfConquest.Common.Adventure
{
    public enum XpSource
    {
        Other = 0,
        Tutoring = 1
    }
}
