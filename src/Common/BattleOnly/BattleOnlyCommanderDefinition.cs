/*
 * Unity asset describing a battle-only commander by reference, stats and skill references, created
 * from the editor's Commanders/BattleOnly menu and found through the commander manifest by
 * reference name.
 */
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.BattleOnly
{
    [Serializable, CreateAssetMenu(fileName = "BattleOnlyCommanderDefinition", menuName = "Commanders/BattleOnly/BattleOnly commander definition")]
    public class BattleOnlyCommanderDefinition : ManifestableObject
    {
        public CommanderReference Reference = new CommanderReference("Cecilia");
        public CommanderStats Stats;
        public List<SkillReference> Skills;
    }
}
