/*
 * Configuration environments: Develop 0, Production 1, PublicTestRealm 2.
 */
namespace SongsOfConquest.Common
{
    public enum GameConfigEnvironment
    {
        Develop = 0,
        Production = 1,
        PublicTestRealm = 2,
    }
}
