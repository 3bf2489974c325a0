using UnityEngine;

namespace SongsOfConquest.Common.Constants
{
    public static class Adventure
    {
        /// <summary>
        /// Selection markers and paths to targets that can be reached this turn.
        /// </summary>
        public static readonly Color SelectionAndPathActiveColor = new Color(0.35f, 0.85f, 0.35f, 1f);

        /// <summary>
        /// Selection markers and paths to targets that cannot be reached this turn.
        /// </summary>
        public static readonly Color SelectionAndPathInactiveColor = new Color(0.55f, 0.55f, 0.55f, 1f);
    }
}
