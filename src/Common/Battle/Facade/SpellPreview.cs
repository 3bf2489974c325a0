
/*
 * Field-only holder for a spell's predicted kills, damage and damage type.
 */
namespace SongsOfConquest.Common.Battle.Facade
{
    public class SpellPreview
    {
        public int Kills;
        public int Damage;
        public DamageType DamageType;
    }
}
