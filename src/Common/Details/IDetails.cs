using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// The content of a details panel (tooltip): it draws itself through the drawer. Secondary
    /// details are shown next to the main ones.
    /// </summary>
    public interface IDetails
    {
        void Draw(IDetailsDrawer drawer, ILocalizationHandler loc);
    }
}
