// Stand-in for the game engine's Unity.Jobs IJobParallelFor: work run once per index by Schedule.
namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }
}
