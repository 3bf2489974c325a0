/*
 * Battle-side AI state, holding its list of blackboard objects much as IAiAdventureState does.
 */
using System.Collections.Generic;
using Fennelia.Cartography;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle
{
	public interface IAiBattleState
	{
		List<IBlackboardObject> BlackboardObjects { get; }
	}
}
