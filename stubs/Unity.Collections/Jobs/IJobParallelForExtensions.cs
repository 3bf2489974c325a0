// Stand-in for the game engine's Unity.Jobs IJobParallelForExtensions: Schedule runs every index in order on the calling thread.
namespace Unity.Jobs
{
    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++)
            {
                jobData.Execute(i);
            }

            return default;
        }
    }
}
