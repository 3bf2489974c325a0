/*
 * Recruitment pool for a rally point that selects or clears a town recruitment pool and reports
 * the selected town through a callback.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IRallyPointRecruitmentPoolComponent : IRecruitmentPoolComponent, IDisposable
    {
        void SetTownSelection(ITownRecruitmentPoolComponent town);

        void ClearTownSelection();

        Action<ITownRecruitmentPoolComponent> OnSelectedTownUpdated { get; set; }
    }
}
