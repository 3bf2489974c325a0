namespace Fennelia.UtilityAI
{
    /// <summary>
    /// How a running think is stopped. Immediate answers at once; AbortAtEndOfCurrentDecision lets
    /// the option being scored finish first.
    /// </summary>
    public enum AbortMode
    {
        Immediate,
        AbortAtEndOfCurrentDecision
    }
}
