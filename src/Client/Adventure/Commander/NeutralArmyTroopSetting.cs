using System;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Commander
{
    /// <summary>
    /// Placement of one figure in a neutral army: local offset from the army's origin, whether it
    /// is mirrored, and the colour it is tinted with.
    /// </summary>
    [Serializable]
    public struct NeutralArmyTroopSetting
    {
        public Vector3 Offset;
        public bool Flip;
        public Color Tint;
    }
}
