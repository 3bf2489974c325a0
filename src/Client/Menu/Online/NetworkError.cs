namespace SongsOfConquest.Client.Menu.Online
{
    /// <summary>Why an online session failed; each has the text "Networking/Error/&lt;name&gt;".</summary>
    public enum NetworkError
    {
    }
}
