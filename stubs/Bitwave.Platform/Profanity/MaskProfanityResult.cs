// Stand-in for the platform layer's result of a profanity check of one text.
namespace Bitwave.Platform
{
    public class MaskProfanityResult
    {
        public MaskProfanityResult(string originalString, string resultString)
        {
            OriginalString = originalString;
            ResultString = resultString;
        }

        public string OriginalString { get; }

        public string ResultString { get; }

        public bool WasFiltered => ResultString != OriginalString;
    }
}
