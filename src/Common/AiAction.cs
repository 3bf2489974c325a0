/*
 * Defines AI behavior kinds with fixed values 0 to 5 and a serializable threat-perception
 * modifier.
 */
using System;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Common.Utilities;

namespace SongsOfConquest.Common
{
    public enum AiBehaviorType
    {
        Default = 0,
        SeekAndDestroy = 1,
        StandGuard = 2,
        MoveToPoint = 3,
        KeepGivenTroops = 4, 
        ModifyThreatPerception = 5, 
    }



    [Serializable]
    public struct AiThreatPerceptionModifier
    {
        /// <summary>
        /// Modifier carries a MinMaxSliderFloat range of 0 to 2.
        /// </summary>
        [MinMaxSliderFloat(0.0f, 2.0f)]
        public float Modifier;
    }


}
