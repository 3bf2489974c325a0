using System;

namespace Fennelia.GameConfig
{
    /// <summary>Name and description the config assigns to a particular platform user.</summary>
    [Serializable]
    public class VipInformation
    {
        public string name;
        public string description;
        /// <summary>Labels shown with the user's details; empty when the config lists none.</summary>
        public string[] tags = Array.Empty<string>();
    }
}
