/*
 * Disposable map entity component exposing its recruiting team's id.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
    using System;

    public interface IBaseRecruitmentPoolComponent : IMapEntityComponent, IDisposable
    {
        int RecruitingTeamId { get;  }
    }
}
