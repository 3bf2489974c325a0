/*
 * Stats keyed by string identifier, with reads of original value, modifier and final value, plus
 * percent modifiers and overwrites.
 */
namespace SongsOfConquest.Common
{
    public interface ICustomModifiableStats : IPurgeModifiableStats
    {
        float GetOriginalValue(string identifier);
        float GetValueModifier(string identifier);
        void AddPercentModifier(string identifier, float value);
        void Overwrite(string identifier, float value);
        float GetValue(string identifier);
    }
}
