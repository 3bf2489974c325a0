namespace SongsOfConquest.Client.InputManagement.Screen
{
    /// <summary>The three pointer buttons of the screen.</summary>
    public interface IScreenInput
    {
        IScreenPointer Primary { get; }
        IScreenPointer Secondary { get; }
        IScreenPointer Tertiary { get; }
    }
}
