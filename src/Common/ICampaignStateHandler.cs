/*
 * Gets, creates and saves campaign states by string identifier, resets progress, and validates all
 * files as a cancellable UniTask.
 */
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using System.Threading;

namespace SongsOfConquest.Common
{
    public interface ICampaignStateHandler
    {
        /// <summary>
        /// Get only creates a missing state when createIfNotExist is passed as true.
        /// </summary>
        Async<CampaignState> Get(string identifier, bool createIfNotExist = false);
        CampaignState Create(string identifier);
        Async Save(CampaignState state);
        void ResetCampaignProgress();
        UniTask ValidateAllFilesTask(CancellationToken cancellationToken = default);
    }
}
