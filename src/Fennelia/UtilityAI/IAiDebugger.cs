namespace Fennelia.UtilityAI
{
    /// <summary>
    /// Lets tools inspect what a reasoner weighed in its latest think.
    /// </summary>
    public interface IAiDebugger
    {
    }
}
