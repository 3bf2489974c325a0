// Stand-in for the game engine's Unity.Jobs IJob: a unit of work run by Schedule.
namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }
}
