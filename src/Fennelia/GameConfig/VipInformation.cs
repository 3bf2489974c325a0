using System;

namespace Fennelia.GameConfig
{
    /// <summary>Name and description the config assigns to a particular platform user.</summary>
    [Serializable]
    public class VipInformation
    {
        public string name;
        public string description;
    }
}
