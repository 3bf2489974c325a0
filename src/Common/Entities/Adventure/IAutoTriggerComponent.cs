namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Runs its triggers by itself at the start of turns, without anyone interacting; the identifier lets trigger commands find and disable it.
    /// </summary>
    public interface IAutoTriggerComponent : IMapEntityComponent
    {
        string TriggerIdentifier { get; }
    }
}
