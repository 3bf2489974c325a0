/*
 * Spell effect kinds, numbered explicitly from zero to five.
 */
namespace SongsOfConquest.Common.Spells
{
    public enum SpellEffectType
    {
        AddBacteria = 0,
        Teleport = 1,
        Summon = 2,
        CreateTroopBattleSpecialEffect = 3,
        WizardWarDance = 4,
        CavalrySpecialist = 5,
    }
}
