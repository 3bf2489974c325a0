/*
 * Ability categories; TroopAbilityDefinition exposes one through Category.
 */
namespace SongsOfConquest.Common
{
    public enum TroopAbilityCategory
    {
        Default,
        Song,
        Bacteria,
        SummonMapEntity,
        SummonTroop,
        MultiTarget,
        Targeted,
        NonTargeted,
        MultiStageTargeted,
        AoE,
        Directional
    }
}
