// Stand-in for the platform layer's options of a profanity check.
using System.Globalization;

namespace Bitwave.Platform
{
    public class MaskProfanityParameters
    {
        public NativeUserID SourceUserID { get; set; }

        public ProfanityContext ProfanityContext { get; set; }

        public CultureInfo SourceLanguage { get; set; }
    }
}
