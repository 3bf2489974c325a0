using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;

namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>
    /// Privileges of the local offline user, who has no platform account: every request is refused.
    /// </summary>
    public class LocalUserPrivilegeManager : IUserPrivilegeManager
    {
        public UniTask<bool> RequestPrivilege(UserPrivilege privilege, bool showUI, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return UniTask.FromResult(false);
        }
    }
}
