/*
 * Serializable holder for one array of modifier change sets, so the whole set can be passed around
 * as a single object.
 */
using System;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using Zenject;
using Newtonsoft.Json;
using Fennelia.Analytics;




namespace SongsOfConquest.Common.Adventure
{
    [Serializable]
    public class InitialSyncModifiers
    {
        public ModifierChangeSet[] AllModifiers;
    }
}
