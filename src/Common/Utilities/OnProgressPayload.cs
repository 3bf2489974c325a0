namespace SongsOfConquest.Common.Utilities
{
    /// <summary>Progress of a long operation: how far it is (0 to 1) and what it is doing.</summary>
    public class OnProgressPayload
    {
        public float ProgressPercent;

        public string LoadingText;
    }
}
