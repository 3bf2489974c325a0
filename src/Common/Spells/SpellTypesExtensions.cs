namespace SongsOfConquest.Common.Spells
{
    public static class SpellTypesExtensions
    {
        /// <summary>
        /// The definition of this spell in the manifest; the spell type's number is the
        /// definition id.
        /// </summary>
        public static ISpellDefinition ToSpellDefinition(this SpellTypes spell, ISpellManifest manifest)
        {
            return manifest.GetDefinition((ushort)spell);
        }
    }
}
