// Stand-in for the game engine's Unity.Jobs IJobExtensions: Schedule runs the job on the calling thread.
namespace Unity.Jobs
{
    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }
    }
}
