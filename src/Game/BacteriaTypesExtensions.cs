using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest
{
    public static class BacteriaTypesExtensions
    {
        /// <summary>
        /// The localization key of the bacteria's name, built from the type's name as
        /// BacteriaReferenceUtility does for bacteria references.
        /// </summary>
        public static string GetLocalizationNameKey(this BacteriaTypes type)
        {
            return BacteriaReferenceUtility.GetLocalizationNameKey(type);
        }
    }
}
