/*
 * Asset holding a shareable list of per-level income tables; a blueprint that references it uses
 * this list instead of its own. FormerlySerializedAs keeps data that was saved under the old field
 * name.
 */
using System.Collections.Generic;
using SongsOfConquest.LevelEditor;
using Fennelia.GameConfig;
using UnityEngine;
using Fennelia.Utilities;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Entities;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Entities.Adventure
{
   public class IncomeGeneratorDefinition : ScriptableObject
    {
        #region INSPECTOR VARIABLES  

        [FormerlySerializedAs("_incomePerLevel")]
        [SerializeField] public List<IncomeGeneratorLevelDefinition> IncomePerLevel =
            new List<IncomeGeneratorLevelDefinition>();

        #endregion INSPECTOR VARIABLES
    }
}
