namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>Ids of special effects played by fixed id from code.</summary>
    public static class StaticSFX
    {
        public const ushort _165_Trigger_Zone_Of_Control_post_Move = 165;
    }
}
