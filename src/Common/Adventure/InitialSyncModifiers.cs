using System;
using Fennelia.Networking;
using Fennelia.Networking.Extensions;
using Fennelia.Utilities;
using SongsOfConquest;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities.Data;
using SongsOfConquest.Common.Entities.Serialization;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Framework;
using Zenject;
using Newtonsoft.Json;
using Fennelia.Analytics;




namespace SongsOfConquest.Common.Adventure
{
    /// <summary>
    /// Holds the full set of modifier change sets for an initial sync.
    /// </summary>
    [Serializable]
    public class InitialSyncModifiers
    {
        public ModifierChangeSet[] AllModifiers;
    }
}
