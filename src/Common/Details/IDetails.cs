using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// The content of a details panel (tooltip): it draws itself through the drawer, in the given
    /// frame. Secondary details are shown next to the main ones.
    /// </summary>
    public interface IDetails
    {
        DetailsFrame Frame { get; }
        void Draw(IDetailsDrawer drawer, ILocalizationHandler loc);
    }
}
