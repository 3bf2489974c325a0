namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>The special effects the game knows, by id.</summary>
    public interface ISpecialEffectsManifest
    {
        /// <summary>The effect of the id; an unlisted id gives a plain one-shot effect of that id.</summary>
        SpecialEffectBlueprint GetEffectBlueprint(ushort id);
    }
}
