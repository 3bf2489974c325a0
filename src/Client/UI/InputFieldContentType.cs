namespace SongsOfConquest.Client.UI
{
    /// <summary>What a text input field accepts.</summary>
    public enum InputFieldContentType
    {
        Standard,
        IntegerNumber,
        DecimalNumber,
        Alphanumeric,
        Name,
    }
}
