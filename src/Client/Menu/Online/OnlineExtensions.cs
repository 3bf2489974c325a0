/*
 * Networking helpers for menus: localized names for regions, game modes and errors looked up by a
 * prefix plus the enum name, a default region chosen from the current language code, and creation,
 * validation and parsing of join codes. A join code is AD or BA for the mode, two digits for the
 * region value and ten random characters from 0-9 and A-Z, fourteen characters in all.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Fennelia.Networking;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Client.Menu.Online
{
    public static class OnlineExtensions
    {
        /// <summary>
        /// Alphabet for the random part; the same characters the validation pattern accepts after
        /// the region digits.
        /// </summary>
        private static readonly char[] CharsForJoinCode = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
        private const int JoinCodeGameIdentifierLength = 10;
        /// <summary>
        /// Accepts only upper-case fourteen-character codes: mode letters, two digits, then ten of
        /// 0-9 or A-Z.
        /// </summary>
        private static readonly Regex JoinCodeValidationRegexp =
            new Regex(@"^((AD)|(BA))[0-9]{2}[0-9A-Z]{10}$",
                RegexOptions.Compiled);
        private static readonly Random Random = new Random();

        public static string GetLocalizedNetworkRegion(this ILocalizationHandler localizationHandler, NetworkRegion region)
        {
            return localizationHandler.GetText($"Networking/Region/{region.ToString()}");
        }
        
        public static NetworkRegion GetRegionBasedOnSelectedLanguage(this ILocalizationHandler localizationHandler)
        {
            // Language codes not listed here fall back to North America.
            var defaultRegion = NetworkRegion.NorthAmerica;
            switch (localizationHandler.CurrentLanguage.LanguageCode)
            {
                case "jp":
                    return NetworkRegion.Japan;
                case "ko":
                case "ko-KR":
                    return NetworkRegion.SouthKorea;
                case "zh-CN":
                    return NetworkRegion.China;
                case "ru":
                    return NetworkRegion.Russia;
                case "pt-BR":
                    return NetworkRegion.SouthAmerica;
                default:
                    return defaultRegion;
            }
        }
        
        public static string GetLocalizedGameModeName(this ILocalizationHandler localizationHandler, GameMode gameMode)
        {
            return localizationHandler.GetText($"MainMenu/{gameMode.ToString()}");
        }

        public static string GetLocalizedNetworkError(this ILocalizationHandler localizationHandler, NetworkError error)
        {
            return localizationHandler.GetText($"Networking/Error/{error.ToString()}");
        }

        /// <summary>
        /// Throws ArgumentException for any mode other than Battle or Adventure; Adventure in
        /// region 3 gives AD03 followed by ten random characters.
        /// </summary>
        public static string GenerateJoinCode(GameMode gameMode, NetworkRegion region)
        {
            string gameModeShortName;
            switch (gameMode)
            {
                case GameMode.Battle:
                    gameModeShortName = "BA";
                    break;
                case GameMode.Adventure:
                    gameModeShortName = "AD";
                    break;
                default: 
                    throw new ArgumentException($"Game mode {gameMode} not supported when generating join codes");
            }
            // The region's enum value padded to two digits, e.g. 3 becomes 03.
            var regionNumber = ((int)region).ToString("D2");
            var gameIdentifierBuilder = new StringBuilder(JoinCodeGameIdentifierLength);
            for (int i = 0; i < JoinCodeGameIdentifierLength; i++)
            {
                gameIdentifierBuilder.Append(CharsForJoinCode[Random.Next(CharsForJoinCode.Length)]);
            }
            return $"{gameModeShortName}{regionNumber}{gameIdentifierBuilder}";
        }

        /// <summary>
        /// Null or empty strings fail before the pattern is tried.
        /// </summary>
        public static bool IsValidJoinCode(string joinCode)
        {
            return !string.IsNullOrEmpty(joinCode) && JoinCodeValidationRegexp.IsMatch(joinCode);
        }

        /// <summary>
        /// Reads the third and fourth characters as the region value, so AD03... gives 3; a string
        /// shorter than four characters makes Substring throw.
        /// </summary>
        public static NetworkRegion ParseJoinCodeForNetworkRegion(string joinCode)
        {
            return (NetworkRegion)int.Parse(joinCode.Substring(2, 2), System.Globalization.NumberStyles.Any);
        }
        
        /// <summary>
        /// Only the two-letter prefix is checked; any other prefix throws ArgumentException.
        /// </summary>
        public static GameMode ParseJoinCodeForGameMode(string joinCode)
        {
            if (joinCode.StartsWith("AD"))
            {
                return GameMode.Adventure;
            }
            if (joinCode.StartsWith("BA"))
            {
                return GameMode.Battle;
            }
            throw new ArgumentException("Can't parse game mode from string "+joinCode);
        }
    }
}
