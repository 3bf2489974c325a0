/*
 * Analytics contract for reporting manual or automatic bug reports and their failures.
 */
namespace Analytics.Events
{
    public interface IApplicationEvents
    {
        void BugReported(bool wasAutoReport);
        void BugReportError(string errorMessage);
    }
}
