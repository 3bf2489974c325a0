namespace Fennelia.AtmosphereNS
{
    /// <summary>
    /// How a weather trigger changes the weather: add to the current values, set them, or clear
    /// them.
    /// </summary>
    public enum AtmosphereTriggerDataType
    {
        Add = 0,
        Set = 1,
        Clear = 2
    }
}
