/*
 * Contract for analytics containers, which expose only a string key.
 */
namespace Analytics
{
    public interface IAnalyticsContainer
    {
        string key { get; }
    }
}
