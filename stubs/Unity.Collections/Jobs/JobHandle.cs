// Stand-in for the game engine's Unity.Jobs JobHandle: jobs run synchronously when scheduled, so a handle is always complete.
namespace Unity.Jobs
{
    public struct JobHandle
    {
        /// <summary>Returns at once: the job already ran inside Schedule.</summary>
        public void Complete()
        {
        }
    }
}
