/*
 * Names the two end-turn provider kinds, Simple and Advanced.
 */
namespace SongsOfConquest.Client.Adventure
{
    public enum EndTurnProviderTypes
    {
        Simple,
        Advanced,
    }
}
