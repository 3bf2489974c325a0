using System.Collections.Generic;
using SongsOfConquest.LevelEditor;
using SongsOfConquest.Data.Builds;
using Fennelia.GameConfig;
using UnityEngine;
using Fennelia.Utilities;
using SongsOfConquest.UI.GameStateHandlers;
using SongsOfConquest.UI.Popups;
using SongsOfConquest.Locator;
using SongsOfConquest.Audio;
using SongsOfConquest.Common.PointsPerLevel;
using SongsOfConquest.Common.Gamestate.State.Data;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Data.LevelEditor.Entities;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.State.Commands;
using SongsOfConquest.Common.Gamestate.State;
using SongsOfConquest.Debugging;
using SongsOfConquest.Common.Gamestate.State.Providers;
using SongsOfConquest.UI.Adventure;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Entities.Adventure
{
   /// <summary>
   /// A shareable asset for per-level income; when an income generator references it, the asset
   /// replaces the generator's inline list.
   /// </summary>
   public class IncomeGeneratorDefinition : ScriptableObject
    {
        #region INSPECTOR VARIABLES  

        /// <summary>
        /// FormerlySerializedAs keeps data saved under the earlier field name, so don't remove it.
        /// </summary>
        [FormerlySerializedAs("_incomePerLevel")]
        [SerializeField] public List<IncomeGeneratorLevelDefinition> IncomePerLevel =
            new List<IncomeGeneratorLevelDefinition>();

        #endregion INSPECTOR VARIABLES
    }
}
