namespace Fennelia.UtilityAI
{
    /// <summary>
    /// How an option calculates its considerations. Product may stop at a consideration that
    /// already makes the product zero; AllConsiderations calculates every one, which keeps the full
    /// picture for debugging.
    /// </summary>
    public enum OptionCalculationMode
    {
        Product,
        AllConsiderations
    }
}
