/*
 * Whether a research applies globally or locally; Global is zero.
 */
namespace SongsOfConquest.Common.Research
{
    public enum ResearchScope
    {
        Global,
        Local
    }
}
