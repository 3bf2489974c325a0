/*
 * Fog manager mode: normal fog or showing the whole map.
 */
namespace SongsOfConquest.Client.Adventure
{
    public enum FogManagerState
    {
        Default,
        ShowEverything,
    }
}
