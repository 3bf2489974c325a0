/*
 * Maps a ground key string to adventure and battle special effect types.
 */
namespace SongsOfConquest.Client
{
    public interface IGroundSpecialEffectMappings
    {
        AdventureSpecialEffectType GetAdventureEffect(string groundKey);
        BattleSpecialEffectType GetBattleEffect(string groundKey);
    }
}
