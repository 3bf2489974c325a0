namespace SongsOfConquest.Common.Constants
{
    public static class Bacterias
    {
        /// <summary>
        /// Bacterias that code applies by type rather than through data.
        /// </summary>
        public static class Tags
        {
            /// <summary>
            /// Given to a troop while it stands on a tower decoration in battle.
            /// </summary>
            public const BacteriaTypes TowerAllParry = BacteriaTypes.TowerAllParry;
        }
    }
}
