using System;

namespace SongsOfConquest.Common.Localization
{
    /// <summary>
    /// Looks up the texts of the current language by key. Arguments fill the text's {0}, {1} …
    /// placeholders. A key that has no text gives the key itself back.
    /// </summary>
    public interface ILocalizationHandler
    {
        LocalizationLanguage CurrentLanguage { get; }

        /// <summary>
        /// Raised after the current language changed, so shown texts can be rebuilt.
        /// </summary>
        event Action OnLanguageChanged;

        bool HasKey(string key);

        string GetText(string key, params object[] args);

        /// <summary>
        /// The text of the key, or the fallback when the key has no text.
        /// </summary>
        string TryGetText(string key, string fallback);

        /// <summary>
        /// The form of the text that fits the count (singular for 1, plural otherwise).
        /// </summary>
        string GetPluralText(string key, int count, params object[] args);

        /// <summary>
        /// Like GetPluralText, or the fallback when the key has no text.
        /// </summary>
        string TryGetPluralText(string key, int count, string fallback);

        /// <summary>
        /// A name in the form that fits the count, without arguments; with no count, the singular.
        /// </summary>
        string GetPluralTextGeneric(string key, int count = 1);

        /// <summary>
        /// The name of a group of several, i.e. the plural form.
        /// </summary>
        string GetPluralTextGroup(string key);

        /// <summary>
        /// Same as GetText without arguments.
        /// </summary>
        string Localize(string key);
    }
}
