// Stand-in for the platform layer's language helpers.
using System.Globalization;

namespace Bitwave.Platform
{
    public static class PlatformLanguageUtility
    {
        /// <summary>The language of an ISO code such as "en" or "pt-BR", or null when the code is unknown.</summary>
        public static CultureInfo TryParseFromISOCode(string isoCode)
        {
            if (string.IsNullOrWhiteSpace(isoCode))
            {
                return null;
            }
            try
            {
                return CultureInfo.GetCultureInfo(isoCode.Trim());
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }
    }
}
