namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>Special effects the client plays on its own (not from the map or battle data).</summary>
    public enum SpecialEffectsType : ushort
    {
        FastForwardNormal = 1000,
    }
}
