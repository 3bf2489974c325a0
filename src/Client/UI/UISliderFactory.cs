/*
 * Zenject placeholder factory for creating IUISlider instances through the container's binding.
 */
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class UISliderFactory : PlaceholderFactory<IUISlider> { }
}
