using UnityEngine;

namespace SongsOfConquest.Client.Menu.Tooltip
{
    /// <summary>
    /// A description shown in a side panel next to a details tooltip, e.g. of a trait; an inactive
    /// one is shown dimmed.
    /// </summary>
    public struct DetailsSidePanelDescription
    {
        public string Title;
        public string Description;
        public bool IsActive;
        public Sprite Icon;
    }
}
