/*
 * Supplies eight read-only string sound keys, one for each name that also appears in MenuSounds
 * apart from None.
 */
namespace SongsOfConquest.Client.Menu
{
    public interface IMenuSoundManifest
    {
        public string ClickKey { get; }
        public string CancelKey { get; }
        public string SelectKey { get; }
        public string SliderIncreaseKey { get; }
        public string SliderDecreaseKey { get; }
        public string HoverKey { get; }
        public string ClickGameButtonKey { get; }
        public string ClickMenuButtonKey { get; }
    }
}
