namespace Fennelia.UtilityAI
{
    /// <summary>
    /// Works out how much something is needed; Calculate leaves the result in NeedScore.
    /// </summary>
    public interface IAiNeedCalculator
    {
    }
}
