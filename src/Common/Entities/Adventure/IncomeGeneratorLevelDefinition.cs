/*
 * One income table and the level from which it applies, until a table with a higher level takes
 * over.
 */
using SongsOfConquest.Common.Economy;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class IncomeGeneratorLevelDefinition
    {
        #region INSPECTOR VARIABLES  

        public int Level = 1;
        public IncomeDefinition Definition;

        #endregion INSPECTOR VARIABLES  
    }
}
