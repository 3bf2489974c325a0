namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>Something a special effect can play on: it gives the points the effect attaches to.</summary>
    public interface ISpecialEffectTarget
    {
        ICharacterNodes CharacterNodes { get; }
    }
}
