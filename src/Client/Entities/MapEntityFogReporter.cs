/*
 * Holds a view's last fog status, which starts at full fog. It invokes OnFogStatusChanged only
 * when a reported status differs from the stored one, so repeated reports of the same status are
 * dropped.
 */
using System;

using SongsOfConquest.Client.Adventure;

using UnityEngine;

namespace SongsOfConquest.Client.Entities
{
    public class MapEntityFogReporter
    {
        public Action<FogAffectableStatus> OnFogStatusChanged { get; set; }
        public FogAffectableStatus CurrentStatus { get; private set; } = FogAffectableStatus.FullFog;

        public void ReportFogStatus(FogAffectableStatus status)
        {
            if (CurrentStatus != status)
            {
                CurrentStatus = status;
                OnFogStatusChanged.SafeInvoke(CurrentStatus);
            }
        }
    }
}
