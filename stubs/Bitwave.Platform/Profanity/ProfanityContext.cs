// Stand-in for the platform layer's kinds of text checked for profanity.
namespace Bitwave.Platform
{
    public enum ProfanityContext
    {
        INGAME,
    }
}
