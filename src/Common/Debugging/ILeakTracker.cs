/*
 * Declares a debug tracker that prints tracked scene contexts, optionally as rich text, and
 * toggles value-monitor display.
 */
namespace SongsOfConquest.Common.Debugging
{
    public interface ILeakTracker
    {
        bool DisplayInValueMonitor { get; set; }

        void PrintTrackedSceneContexts(bool richText);
    }
}
