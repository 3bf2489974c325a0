namespace SongsOfConquest.Common.Localization
{
    /// <summary>
    /// A language of the string tables: its name (also the name of its data file) and its code,
    /// e.g. "English" and "en".
    /// </summary>
    public class LocalizationLanguage
    {
        public string Name { get; }
        public string LanguageCode { get; }

        public LocalizationLanguage(string name, string languageCode)
        {
            Name = name;
            LanguageCode = languageCode;
        }

        public override string ToString() => $"{Name} ({LanguageCode})";
    }
}
