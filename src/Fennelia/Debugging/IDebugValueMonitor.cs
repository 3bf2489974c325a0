namespace Fennelia.Debugging
{
    /// <summary>
    /// A board of labelled values for watching the game while it runs. Values can belong to an
    /// owner, which can clear all of its values at once.
    /// </summary>
    public interface IDebugValueMonitor
    {
        void SetValue(string label, object value, object owner = null);

        void ClearValue(string label);

        void ClearValues(object owner);
    }
}
