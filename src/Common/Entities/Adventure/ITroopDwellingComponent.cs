/*
 * Recruitment pool for dwellings with a settable pillaged flag, a callback for pillage changes and
 * a research override flag.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface ITroopDwellingComponent : IRecruitmentPoolComponent
    {
        Action<bool> OnPillagedStateChanged { get; set; }
        bool HasResearchOverride { get; }
        bool IsPillaged { get; set; }
    }
}
