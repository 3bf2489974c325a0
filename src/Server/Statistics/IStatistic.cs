/*
 * Tracks a statistic by receiving executed command responses.
 */
using Fennelia.Networking;

namespace SongsOfConquest.Server.Statistics
{
    public interface IStatistic
    {
        void HandleResponseExecuted(ICommandResponse response);
    }
}
