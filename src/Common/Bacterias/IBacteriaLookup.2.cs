/*
 * Per-type bacteria queries: special effects, notification tone, whether a buff or nerf shows on
 * self, tooltip details and information, and a search over enum names by prefix.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common.Details;

namespace SongsOfConquest.Common.Bacterias
{
    public interface IBacteriaLookup
    {
        ISpecialEffectEntry GetSpecialEffect(BacteriaTypes type);

        ISpecialEffectEntry GetModifierSpecialEffect(BacteriaTypes type);

        BacteriaNotificationType GetNotificationType(BacteriaTypes type);

        bool ShouldShowBuffNerfOnSelf(BacteriaTypes type);

        /// <summary>
        /// GetDetails needs a non-nullable BacteriaCasterInformation.
        /// </summary>
        IDetails GetDetails(BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation);

        /// <summary>
        /// Here the caster information is nullable and defaults to null, unlike GetDetails.
        /// </summary>
        BacteriaInformation GetInformation(BacteriaTypes type, BacteriaCasterInformation? casterInformation = null);

        /// <summary>
        /// Gets every type that has it's name starting with this string.
        /// </summary>
        IEnumerable<BacteriaTypes> GetEnumStartingWith(string partOfEnum);
    }
}
