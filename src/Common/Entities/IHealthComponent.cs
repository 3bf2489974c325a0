/*
 * Declares a health component with remaining health, settable lost health, a modifiable maximum,
 * and a change callback that carries HealthChangePayload.
 */
using System;

namespace SongsOfConquest.Common.Entities
{
    public interface IHealthComponent : IMapEntityComponent
    {
        int HealthLeft { get; }

        int HealthLost { get; set; }

        ModifiableStatsInt MaxHealth { get; }

        Action<HealthChangePayload> OnHealthChanged { get; set; }
    }
}
