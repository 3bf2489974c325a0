namespace Fennelia.AtmosphereNS
{
    /// <summary>
    /// Which weather layer a trigger changes: the map's lasting offset or a temporary overlay.
    /// </summary>
    public enum AtmosphereTriggerDataAffect
    {
        Offset = 0,
        Overlay = 1
    }
}
