/*
 * Fog state of an affectable object: visible, partly fogged or fully fogged.
 */
namespace SongsOfConquest.Client.Adventure
{
    public enum FogAffectableStatus
    {
        Visible,
        Partial,
        FullFog
    }
}
