/*
 * Simulates a client network timeout lasting the given seconds.
 */
namespace SongsOfConquest
{
    public interface INetworkProjectUpdater
    {
        void SimulateClientTimeout(float seconds);
    }
}
