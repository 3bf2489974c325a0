/*
 * Disposable battle component tracking which team claimed it, with a claimed flag, SetClaimedTeam
 * and a callback that receives the team id.
 */
using System;

namespace SongsOfConquest.Common.Entities.Battle {
    public interface IBattleClaimableComponent : IMapEntityComponent, IDisposable {
        int ClaimedTeamId { get; }
        bool IsClaimed { get; }
        void SetClaimedTeam(int teamId);
        
        Action<int> OnClaimedTeamSet { get; set; }
    }
}
