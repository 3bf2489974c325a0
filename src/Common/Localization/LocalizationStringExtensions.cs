namespace SongsOfConquest.Common.Localization
{
    public static class LocalizationStringExtensions
    {
        /// <summary>
        /// The text of this key in the current language, with the arguments filled in.
        /// </summary>
        public static string Localize(this string key, ILocalizationHandler localizationHandler, params object[] args)
        {
            return localizationHandler.GetText(key, args);
        }

        /// <summary>
        /// The form of this key's text that fits the count, with the arguments filled in. The
        /// count only picks the form; pass it again as an argument to show it.
        /// </summary>
        public static string LocalizePlural(this string key, int count, ILocalizationHandler localizationHandler, params object[] args)
        {
            return localizationHandler.GetPluralText(key, count, args);
        }
    }
}
