namespace Fennelia.UtilityAI
{
    /// <summary>
    /// How an option calculates its considerations.
    /// </summary>
    public enum OptionCalculationMode
    {
        Product,
        AllConsiderations
    }
}
