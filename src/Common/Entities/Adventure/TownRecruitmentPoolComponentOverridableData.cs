/*
 * Per-entity troop stock of a town pool, one entry per faction, unit and upgrade, editable as
 * starting troops in the level editor.
 */
using Fennelia.Utilities;
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class TownRecruitmentPoolComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/TownRecruitmentPoolComponentOverridableData/StartingTroops", profileTypes: ContentProfileType.Adventure)]
        public List<TroopReference> Troops = new();
    }
}
