using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Common.Gamestate
{
    /// <summary>
    /// Stores a wielder's essences by type.
    /// </summary>
    public interface IEssenceWallet
    {
        // Modifies the currently stored value of the specified essence type by the specified amount.
        void Add(EssenceType type, int amount);

        // Reduces the currently stored value of the specified essence type by the specified amount.
        void Reduce(EssenceType type, int amount);

        // Sets all essences to 0.
        void Clear();

        // Get the amount currently stored for the specified essence type.
        int Amount(EssenceType type);
        
        // Checks whether the commander can cast the given spell.
        bool CanAffordToCast(ISpellDefinition spellDefinition, int numberOfCasts = 1);
        
        // Reduces the stored essences by the spell cost.
        void PayForSpell(ISpellDefinition spellDefinition);
        
        /// <summary>
        /// A wallet that always stays at zero.
        /// </summary>
        public bool AlwaysEmpty { get; }
    }
}
