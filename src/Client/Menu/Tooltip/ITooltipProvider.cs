using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Client.Menu.Tooltip
{
    /// <summary>
    /// Gives the tooltip of something, in the current language.
    /// </summary>
    public interface ITooltipProvider
    {
        TooltipDescription GetTooltip(ILocalizationHandler localizationHandler);
    }
}
